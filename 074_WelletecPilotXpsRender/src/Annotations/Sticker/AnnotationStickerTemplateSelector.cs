/*
 * Picks a sticker template. Stickers whose markup kind is "Markup" get the graphic or the point
 * template, depending on IsGraphicAnnotation, and all others get the legacy template.
 */
using System.Windows;
using System.Windows.Controls;

namespace Welletec.Pilot.XpsRender.Annotations.Sticker
{
    public class AnnotationStickerTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LegacyStickerTemplate { get; set; }
        public DataTemplate MarkupForPointTemplate { get; set; }
        public DataTemplate GraphicMarkupTemplate { get; set; }


        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A direct cast, so a non-null item of another type throws InvalidCastException. A
            // null item returns a null template.
            var sticker = (AnnotationSticker)item;

            if (sticker == null)
                return null;

            if (sticker.Markup.Kind == "Markup")
            {
                if (!sticker.IsGraphicAnnotation)
                    return MarkupForPointTemplate;
                return GraphicMarkupTemplate;
            }

            return LegacyStickerTemplate;
        }
    }

    
}
