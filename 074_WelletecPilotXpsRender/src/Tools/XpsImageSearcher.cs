/*
 * Scans an XML stream node by node and reports whether any attribute marks an image: a Fill
 * referencing a StaticResource, or any attribute whose name contains ImageSource.
 */
using System.Xml;

namespace Welletec.Pilot.XpsRender.Tools
{
    internal class XpsImageSearcher
    {
        public static bool SearchForImage(XmlReader nodeReader)
        {
            bool hopa;
            bool hasdata = false;
            do
            {
                if (nodeReader.AttributeCount > 0)
                {
                    nodeReader.MoveToFirstAttribute();
                    do
                    {
                        if (nodeReader.Name.Equals("Fill") && nodeReader.Value.Contains("StaticResource"))
                        {
                            hasdata = true;
                            break;
                        }
                        else if (nodeReader.Name.Contains("ImageSource"))
                        {
                            hasdata = true;
                            break;
                        }
                    } while (nodeReader.MoveToNextAttribute() && !hasdata);

                    // Returns from the attributes to the owning element so the next Read advances
                    // to the following node.
                    nodeReader.MoveToElement();
                }
                // Reading continues after a match, so the reader ends up consumed to its end.
                hopa = nodeReader.Read();

            } while (hopa);
            return hasdata;
        }
    }
}
