using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using SynchronizationState = Welletec.Pilot.LocalStorage.SynchronizationState;
using Welletec.Pilot.ClientCore.ObjectCard;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.XpsRender.Annotations
{
    /// <summary>
    /// An annotation object of the document: its markups (one AnnotationContainer each) together
    /// with the object's card attributes, type, author and dates.
    /// </summary>
    public class AnnotationContainerWithAttributes
    {
        public AnnotationContainerWithAttributes(Guid id, int typeId, string page,
            IReadOnlyDictionary<string, ObjectCardAttributeValue> attributes, IEnumerable<AnnotationContainer> markups)
        {
            Id = id;
            TypeId = typeId;
            Page = page;
            Attributes = attributes;
            Markups = markups?.ToList() ?? new List<AnnotationContainer>();
        }

        public Guid Id { get; }

        public int TypeId { get; }

        /// <summary>
        /// The mark of the user the annotation is shown with (the creator's mark).
        /// </summary>
        public string Page { get; }

        public IReadOnlyDictionary<string, ObjectCardAttributeValue> Attributes { get; set; }

        public List<AnnotationContainer> Markups { get; }

        /// <summary>
        /// The first markup; a single-markup annotation (sticker, red pencil) has only this one.
        /// </summary>
        public AnnotationContainer Annotation => Markups.FirstOrDefault();

        public string Title { get; set; }

        public string Author { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public SynchronizationState SynchronizationState { get; set; }

        /// <summary>
        /// Replaces the markup with the same Id by the given one, or adds it when there is none.
        /// </summary>
        public void UpdateMarkup(AnnotationContainer markup)
        {
            var index = Markups.FindIndex(x => x.Id == markup.Id);
            if (index >= 0)
                Markups[index] = markup;
            else
                Markups.Add(markup);
        }

        /// <summary>
        /// The object attribute that stores the markups: "markups" when the object has it, else
        /// the older "annotation" attribute. Placing the markups is editing that attribute.
        /// </summary>
        public string AnnotationAttrName =>
            Attributes != null && Attributes.ContainsKey(MARKUPS_ATTRIBUTE) ? MARKUPS_ATTRIBUTE : ANNOTATION_ATTRIBUTE;

        /// <summary>
        /// A copy that can be edited apart from this one: its own list of copied markups (the
        /// markups' stored data are shared, they are replaced rather than changed), the same
        /// attributes, type, author, dates and sync state.
        /// </summary>
        public AnnotationContainerWithAttributes Clone()
        {
            var markups = Markups.Select(m => new AnnotationContainer
            {
                AnnotationId = m.AnnotationId,
                Version = m.Version,
                PositionX = m.PositionX,
                PositionY = m.PositionY,
                PageNumber = m.PageNumber,
                Data = m.Data,
                Kind = m.Kind,
                Markup = m.Markup
            });
            return new AnnotationContainerWithAttributes(Id, TypeId, Page, Attributes, markups)
            {
                Title = Title,
                Author = Author,
                CreatedDate = CreatedDate,
                ModifiedDate = ModifiedDate,
                SynchronizationState = SynchronizationState
            };
        }

        private const string MARKUPS_ATTRIBUTE = "markups";
        private const string ANNOTATION_ATTRIBUTE = "annotation";
    }
}
