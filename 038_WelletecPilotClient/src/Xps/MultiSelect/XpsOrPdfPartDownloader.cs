/*
 * Loads the parts that go with an object's document body from the files of its current snapshot:
 * signatures, annotations with their messages, barcode, text labels and graphic layer elements.
 * Each file is fetched through an operation created by the injected factory. Handlers on that
 * operation's Completed event unsubscribe themselves, check for success and store the parsed
 * result in a public property. Graphic layer elements load in two stages: the element file is
 * deserialized and listed, then its content file is fetched and attached to the listed element
 * whose ContentId appears in the content file's name.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.XpsRender.GraphicLayer;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Xps.Packaging;

namespace Welletec.Pilot.Client.Xps.MultiSelect
{
	internal class XpsOrPdfPartDownloader : IXpsPartDownloader
	{
		private readonly ILog _logger = LogManager.GetLogger(typeof(XpsOrPdfPartDownloader));

		/// <summary>
		/// Object whose ActualFileSnapshot supplies the files for every download except the
		/// overloads that take a file list.
		/// </summary>
		protected INObject _actualObject;
		private readonly IFileLoadOperationFactory _factory;
		private readonly IGraphicElementContentFactory _graphicElementContentFactory;
		/// <summary>
		/// Snapshot file list that the graphic layer completion handlers search for content files;
		/// only the two graphic layer download methods set it, so it stays null until one of them
		/// runs.
		/// </summary>
		private IReadOnlyList<INFile> _files;

		/// <summary>
		/// XPS, аннотации и графический слой (эл-т, содержание).
		/// </summary>
		/// <param name="actualObject">Загружаемый объект.</param>
		/// <param name="graphicElementContentFactory">Фабрика для содержания эл-та граф. слоя.</param>
		public XpsOrPdfPartDownloader(INObject actualObject, IFileLoadOperationFactory factory, IGraphicElementContentFactory graphicElementContentFactory)
		{
			_actualObject = actualObject;
			_factory = factory;
			_graphicElementContentFactory = graphicElementContentFactory;
			// Only these two lists exist from the start; Annotations, the signature lists, Barcode
			// and TextLabels stay null until their downloads complete.
			GraphicLayerElements = new List<GraphicLayerElement>();
			AnnotationMessages = new List<INMessage>();
		}

		public IList<IObject> Annotations { get; private set; }
		public IList<XpsSignatureDefinition> SignatureDefinitions { get; private set; }
		public IList<DSignatureRequest> AdditionalSignatureRequests { get; private set; }
		public IList<XpsRender.Signatures.DigitalSignature> Signatures { get; private set; }
		public IList<GraphicLayerElement> GraphicLayerElements { get; private set; }
		public string Barcode { get; private set; }
		public string TextLabels { get; private set; }
		public List<INMessage> AnnotationMessages { get; private set; }
		public EventHandler<GraphicLayerLoadedEventArgs> OnGraphicLayerElementLoaded { get; set; }

		public Func<Stream> DownloadXpsBody(IReadOnlyList<INFile> files)
		{
			// With no matching name the file is null, and DownloadBody then returns null without
			// starting an operation.
			var file = files.FirstOrDefault(f => f.Name.IsXpsAlike());
			return DownloadBody(file);
		}

		public Func<Stream> DownloadXpsOrPdfBody(IReadOnlyList<INFile> files)
		{
			var file = files.FirstOrDefault(f => f.Name.IsXpsOrPdfAlike());
			return DownloadBody(file);
		}

		public void DownloadSignatures()
		{
			// The importer fetches signatures and definitions through the same factory; the three
			// lists are read from it only after that call returns.
			var signatureImporter = new Client.Signature.PilotSignatureImporter();
			signatureImporter.DownloadSignaturesAndDefinitions(_actualObject, _factory);
			SignatureDefinitions = signatureImporter.GetDefinitions();
			AdditionalSignatureRequests = signatureImporter.GetAdditionalRequests();
			Signatures = signatureImporter.GetSignatures();
		}

		public async Task<(IList<IObject> Annotations, IList<INMessage> AnnotationMessages)> DownloadAnnotationsAndMessagesAsync(
			IContextWrapper context, IContextThreadDispatcher dispatcher, DateTime versionUtc)
		{
			// Annotations is replaced on each call, but AnnotationMessages is only appended to
			// below and never cleared here, so messages from every call accumulate.
			Annotations = await new AnnotationLoader(context, dispatcher)
				.LoadAsync(_actualObject, versionUtc);

			foreach (var annotation in Annotations)
			{
				// Each annotation's messages are awaited before the next load starts, so messages
				// are appended in the order of Annotations.
				var messagesObjects = await new ImportMessageLoader(context, dispatcher)
					.LoadAsync(annotation.Id);
				AnnotationMessages.AddRange(messagesObjects);
			}

			return (Annotations, AnnotationMessages);
		}

		public void DownloadLabels()
		{
			DownloadLabels(_actualObject.ActualFileSnapshot.Files);
		}

		public void DownloadLabels(IReadOnlyList<INFile> files)
		{
			// The name must equal "PilotTextLabels" exactly; with no such file, TextLabels keeps
			// its previous value.
			var file = files.FirstOrDefault(f => f.Name.Equals("PilotTextLabels"));
			if (file == null)
				return;

			var operation = _factory.Create(file);
			operation.Completed += TextBlocksFileLoadCompleted;
			operation.Processing();
		}

		public void DownloadBarcode()
		{
			var file = _actualObject.ActualFileSnapshot.Files.FirstOrDefault(f => f.Name.Equals("PilotBarcode"));
			if (file == null)
				return;

			var operation = _factory.Create(file);
			operation.Completed += BarcodeFileLoadCompleted;
			operation.Processing();
		}

		public void DownloadGraphicLayerElements()
		{
			_files = _actualObject.ActualFileSnapshot.Files;
			// Sorted newest first by Modified. The completion handler skips any ElementId that is
			// already listed, so when operations complete in start order, the newest file of each
			// element is the one kept.
			var files = _files.Where(f => f.Name.Contains("PILOT_GRAPHIC_LAYER_ELEMENT_")).OrderByDescending(f => f.Modified).ToList();

			// Cleared before any operation starts, so elements from an earlier call are not mixed
			// with the new load.
			GraphicLayerElements.Clear();
			foreach (var file in files)
			{
				var operation = _factory.Create(file);
				operation.Completed += GraphicLayerLoadingCompleted;
				operation.Processing();
			}
		}

		public void DownloadGraphicLayerElement(Guid id)
		{
			_files = _actualObject.ActualFileSnapshot.Files;
			// A Guid concatenated with a string uses its default hyphenated form, which must
			// appear in the file name.
			var file = _files.FirstOrDefault(f => f.Name.Contains("PILOT_GRAPHIC_LAYER_ELEMENT_" + id));
			if (file == null)
			{
				// A null argument is how every failure of this single-element path is reported, so
				// a listener waiting for the element always gets a call.
				OnGraphicLayerElementLoaded?.Invoke(this, null);
				return;
			}

			var operation = _factory.Create(file);
			operation.Completed += GraphicElementLoadingCompleted;
			operation.Processing();
		}

		/// <summary>
		/// Загружает графический элемент и запускает загрузку его содержания.
		/// </summary>
		internal void GraphicLayerLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			// Each handler detaches itself so that an operation never delivers the same result
			// twice.
			operation.Completed -= GraphicLayerLoadingCompleted;

			if (!operation.IsCompletedSuccessfully())
				return;

			GraphicLayerElement graphicElement;
			using (var stream = e.GetStream())
			{
				stream.Position = 0;
				graphicElement = GraphicLayerElement.Deserialize(stream);
			}

			if (graphicElement == null)
				return;

			// An element ID that is already listed is skipped.
			var alreadyListed = GraphicLayerElements.Any(g => g.ElementId == graphicElement.ElementId);
			if (alreadyListed)
				return;

			graphicElement.FileName = e.FileName;
			var contentFileName = graphicElement.GetContentFileName();
			// The element is listed only when its content file exists. This keeps
			// AddContentGraphicLayerElementToList able to find a listed element when that content
			// arrives.
			var file = _files.FirstOrDefault(f => f.Name.Equals(contentFileName));
			if (file == null)
				return;

			GraphicLayerElements.Add(graphicElement);
			var contentOperation = _factory.Create(file);
			contentOperation.Completed += GraphicLayerContentLoadingCompleted;
			contentOperation.Processing();
		}

		internal void GraphicLayerContentLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			operation.Completed -= GraphicLayerContentLoadingCompleted;

			if (!operation.IsCompletedSuccessfully())
				return;

			using (var stream = e.GetStream())
			{
				// Copying into a MemoryStream gives a seekable stream, so the Position reset in
				// AddContentGraphicLayerElementToList works whatever the source stream supports.
				MemoryStream ms = new MemoryStream();
				stream.CopyTo(ms);

				AddContentGraphicLayerElementToList(ms, e.FileName);
			}
		}

		private GraphicLayerElement AddContentGraphicLayerElementToList(Stream stream, string fileName)
		{
			stream.Position = 0;
			// First throws InvalidOperationException if no listed element's ContentId appears in
			// the file name; the listing rule applied before each content load keeps a match
			// present.
			var element = GraphicLayerElements.First(e => fileName.Contains(e.ContentId.ToString()));

			// The factory chooses how to build the content from the element's ContentType.
			var content = _graphicElementContentFactory.MakeContent(element.ContentType, stream);
			element.GraphicLayerElementContent = content;

			return element;
		}

		/// <summary>
		/// Загружает графический элемент и его содержание.
		/// Более "полная" версия GraphicLayerLoadingCompleted()
		/// </summary>
		internal void GraphicElementLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			operation.Completed -= GraphicElementLoadingCompleted;

			if (!operation.IsCompletedSuccessfully())
			{
				OnGraphicLayerElementLoaded?.Invoke(this, null);
				return;
			}

			GraphicLayerElement actualGraphicElement;
			using (var stream = e.GetStream())
			{
				stream.Position = 0;
				actualGraphicElement = GraphicLayerElement.Deserialize(stream);
			}

			if (actualGraphicElement == null)
			{
				OnGraphicLayerElementLoaded?.Invoke(this, null);
				return;
			}

			// An element that is already listed is refreshed in place with Actualize and reported
			// at once, without fetching its content again.
			var alreadyListedGraphicElement = GraphicLayerElements.FirstOrDefault(g => g.ElementId == actualGraphicElement.ElementId);

			if (alreadyListedGraphicElement == null)
			{
				// As in GraphicLayerLoadingCompleted, the element is listed only once its content
				// file exists; otherwise the load is reported as failed.
				var file = _files.FirstOrDefault(f => f.Name.Equals("PILOT_CONTENT_GRAPHIC_LAYER_ELEMENT_" + actualGraphicElement.ContentId));
				if (file == null)
				{
					OnGraphicLayerElementLoaded?.Invoke(this, null);
					return;
				}

				GraphicLayerElements.Add(actualGraphicElement);
				var contentOperation = _factory.Create(file);
				contentOperation.Completed += GraphicElementContentLoadingCompleted;
				contentOperation.Processing();
			}
			else
			{
				alreadyListedGraphicElement.Actualize(actualGraphicElement);
				// The event argument wraps the single updated element in a list.
				OnGraphicLayerElementLoaded?.Invoke(this, new GraphicLayerLoadedEventArgs(new List<GraphicLayerElement>() { alreadyListedGraphicElement }));
			}
		}

		internal void GraphicElementContentLoadingCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			operation.Completed -= GraphicElementContentLoadingCompleted;

			if (!operation.IsCompletedSuccessfully())
			{
				OnGraphicLayerElementLoaded?.Invoke(this, null);
				return;
			}

			GraphicLayerElement element;
			using (var stream = e.GetStream())
			{
				MemoryStream ms = new MemoryStream();
				stream.CopyTo(ms);

				element = AddContentGraphicLayerElementToList(ms, e.FileName);
			}

			// The element is reported only after its content has been attached.
			OnGraphicLayerElementLoaded?.Invoke(this, new GraphicLayerLoadedEventArgs(new List<GraphicLayerElement>() { element }));
		}

		internal void TextBlocksFileLoadCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			operation.Completed -= TextBlocksFileLoadCompleted;

			if (!operation.IsCompletedSuccessfully())
			{
				// Rethrowing inside the Completed handler sends the error to whatever code raised
				// the event, not to the caller of DownloadLabels.
				throw e.Error;
			}

			string textLabels;
			using (var sr = new StreamReader(e.GetStream()))
			{
				textLabels = sr.ReadToEnd();
			}
			// The whole file is read as one string; no parsing is done here.
			TextLabels = textLabels;
		}

		internal void BarcodeFileLoadCompleted(object sender, FileLoadOperationCompletedEventArgs e)
		{
			var operation = (IFileLoadOperation)sender;
			operation.Completed -= BarcodeFileLoadCompleted;

			if (!operation.IsCompletedSuccessfully())
			{
				throw e.Error;
			}

			string barcode;
			using (var sr = new StreamReader(e.GetStream()))
			{
				barcode = sr.ReadToEnd();
			}
			Barcode = barcode;
		}

		public async Task DownloadAllAsync(IContextWrapper context, IContextThreadDispatcher dispatcher)
		{
			DownloadSignatures();
			// Annotations are loaded for the snapshot's Created time and awaited before the
			// barcode, label and graphic layer operations are started.
			await DownloadAnnotationsAndMessagesAsync(context, dispatcher, _actualObject.ActualFileSnapshot.Created);
			DownloadBarcode();
			DownloadLabels();
			DownloadGraphicLayerElements();
		}

		public Func<Stream> DownloadBody(INFile file)
		{
			// Null for a Func, and this is returned when the file is null.
			Func<Stream> xpsBodyStream = default;

			if (file != null)
			{
				var operation = _factory.Create(file);
				operation.Completed += (sender, e) =>
				{
					// The result is whatever the handler has assigned by the time Processing
					// returns; if the handler has not run yet, or the operation failed, null is
					// returned.
					if (operation.IsCompletedSuccessfully())
						xpsBodyStream = e.GetStream;
				};
				operation.Processing();
			}

			return xpsBodyStream;
		}
	}
}
