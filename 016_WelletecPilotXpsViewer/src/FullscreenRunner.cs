/*
 * Switches the viewer between its main window and a separate fullscreen window by passing the open
 * document from one MainViewModel to another. Each toggle flips a flag. Going fullscreen hides the
 * main view, reads the current document's original stream into a memory stream and opens it in a
 * new view model shown through IViewHandler. Going back moves the document from that view model
 * into the main one after clearing it. The last context and file path are kept between toggles, so
 * a toggle with nothing open can reuse them.
 */
using System;
using Welletec.Pilot.XpsRender.Tools;

namespace Welletec.Pilot.XpsViewer
{
    /// <summary>
    /// Runs all stuff related to fullscreen mode.
    /// </summary>
    public class FullscreenRunner
    {
        /// <summary>
        /// Flipped at the start of every toggle, and put back to false when there is no document to
        /// show.
        /// </summary>
        private bool _isFullscreenMode; // Fullscreen(true) no(false)
        internal readonly MainViewModel _mainViewModel;
        private readonly IViewHandler _viewHandler;
        // Stuff to save current state
        private DocumentContext _openedDocumentContext;
        private String _currentOpenedFilePath;
        /// <summary>
        /// Replaced on each switch to fullscreen; after switching back it is cleared but the
        /// reference is kept.
        /// </summary>
        internal MainViewModel _fullScreenViewModel;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="viewModel">View model of the main window</param>
        public FullscreenRunner(MainViewModel viewModel, IViewHandler viewHandler)
        {
            _mainViewModel = viewModel;
            _viewHandler = viewHandler;


        }

        /// <summary>
        /// Common method.
        /// </summary>
        public void OnToggleFullscreenMode(object sender, EventArgs e)
        {
            // The flip happens before the null check, so with no main view model the flag still
            // alternates while nothing else changes.
            _isFullscreenMode = !_isFullscreenMode;
            if (_mainViewModel == null) return;
            if (_isFullscreenMode)
            {
                if (_mainViewModel.GetCurrentDocumentContext() == null && _openedDocumentContext == null)
                {
                    // Undo the flip so that the next toggle tries fullscreen again instead of
                    // taking the return path.
                    _isFullscreenMode = false;
                    return;
                }
                //go full 
                _viewHandler.Hide();
                var fileSaver = _mainViewModel.GetFileSaver();
                // When no document is open, the context and path from the previous toggle are
                // reused; when none was ever saved, the toggle returns above.
                if (_mainViewModel.GetCurrentDocumentContext() != null)
                {
                    _openedDocumentContext = _mainViewModel.GetCompiledDocumentContext();
                    _currentOpenedFilePath = _mainViewModel.GetCurrentOpenedFile();
                }
                var documentStream =
                    IoUtils.CreateMemoryStream(_openedDocumentContext.GetStream(DocumentUsageArea.Original));

                _fullScreenViewModel = new MainViewModel(_mainViewModel.DialogService, true,
                    _mainViewModel.SettingsProvider);


                // The fullscreen window's own toggle reaches this same handler, which takes the
                // else branch to return to normal mode.
                _fullScreenViewModel.OnToggleFullscreenMode += OnToggleFullscreenMode;
                _viewHandler.CreateAndShowFullscreenView(_fullScreenViewModel);
                
                // The document is opened only after the fullscreen view exists; the path passed
                // here is read from the main model, while the path set on the next line is the
                // saved one.
                _fullScreenViewModel.CreateOpenDocumentContext(documentStream, fileSaver,
                    _mainViewModel.GetCurrentOpenedFile());
                _fullScreenViewModel.SetCurrentOpenedFile(_currentOpenedFilePath);
            }
            else
            {
                //go normal from full
                if (_fullScreenViewModel.GetCurrentDocumentContext() != null)
                {
                    _openedDocumentContext = _fullScreenViewModel.GetCompiledDocumentContext();
                    _currentOpenedFilePath = _fullScreenViewModel.GetCurrentOpenedFile();
                }
                var documentStreamCompiled =
                    IoUtils.CreateMemoryStream(_openedDocumentContext.GetStream(DocumentUsageArea.Original));

                // The main model is emptied before it receives the document coming back from
                // fullscreen.
                _mainViewModel.Clear();
                var fileSaver = _fullScreenViewModel.GetFileSaver();
                // Unsubscribed before its window closes, so the discarded view model can no longer
                // call this handler.
                _fullScreenViewModel.OnToggleFullscreenMode -= OnToggleFullscreenMode;
                _viewHandler.CloseFullscreenView();
                _viewHandler.Show();
                _mainViewModel.CreateOpenDocumentContext(documentStreamCompiled,
                    fileSaver,
                    _fullScreenViewModel.GetCurrentOpenedFile());
                _mainViewModel.SetCurrentOpenedFile(_currentOpenedFilePath);
                // Cleared last, because the call above still reads its current file.
                _fullScreenViewModel.Clear();
            }
        }
    }
}
