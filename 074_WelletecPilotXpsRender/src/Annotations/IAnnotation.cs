/*
 * Read-only view of one annotation: its author name, text, optional date, id and stored object.
 */
using System;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.XpsRender.Annotations
{
	public interface IAnnotation
	{
		string UserName { get; }
		string AnnotationText { get; }
		DateTime? AnnotationDate { get; }
		Guid AnnotationId { get; }
		IObject StorageItem { get; }
	}
}
