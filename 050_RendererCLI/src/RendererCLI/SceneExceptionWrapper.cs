/*
 * Pairs a wrapped scene with an error callback. ReportError builds an Exception from a message,
 * attaches the captured stack trace text and hands it to the callback. Releasing drops the
 * callback and then disposes the wrapped scene.
 */
using System;
using System.Diagnostics;
using Welletec.Pilot.BimUtils;

namespace RendererCLI
{
	public partial class SceneExceptionWrapper : ISceneInterface
	{
		private ISceneInterface _scene;
		private Action<Exception> _errorHandler;

		public SceneExceptionWrapper(ISceneInterface scene, Action<Exception> errorHandler)
		{
			_scene = scene;
			_errorHandler = errorHandler;
		}

		private void ReleaseScene()
		{
			_errorHandler = null;
			var scene = _scene;
			if (scene != null)
			{
				scene.Dispose();
			}
			GC.KeepAlive(this);
		}

		private void ReportError(string message, StackTrace stackTrace)
		{
			string trace = stackTrace.ToString();
			var exception = new Exception(message);
			var handler = _errorHandler;
			// The handler receives the exception returned here, not the one built above.
			var reported = ExceptionHelpers.SetStackTrace(exception, trace);
			handler.Invoke(reported);
			GC.KeepAlive(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseScene();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
