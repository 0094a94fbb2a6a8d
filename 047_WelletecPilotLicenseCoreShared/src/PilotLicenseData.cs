/*
 * Wraps one license transaction, made of an id, organization, non-commercial flag and either a
 * granted PilotLicense or a PilotRequest, as the pilot-license XML root, and writes it to or reads
 * it from a stream. FromXml hooks the serializer's UnknownElement event so that documents whose
 * license or request carries a full or trial child, instead of products and validity, are still
 * read. The handlers build a product list from that child and write it straight into the
 * PilotLicense or PilotRequest being filled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Welletec.Pilot.LicenseCoreShared
{
    [XmlRoot(ElementName = "pilot-license")]
    public struct PilotLicenseData
    {
        [XmlElement(ElementName="license-id")]
        public Guid Id;

        [XmlElement(ElementName = "organization")]
        public OrganizationInfo OrganizationInfo;

        [XmlElement(ElementName = "non-commercial")]
        public bool? NonCommercialUsage;

        [XmlElement(ElementName="license")]
        public PilotLicense License;

        [XmlElement(ElementName = "request")]
        public PilotRequest Request;

        /// <summary>
        /// Request stays null, so the serializer omits the request element and writes only the
        /// license.
        /// </summary>
        public PilotLicenseData(Guid transactionId, OrganizationInfo info, PilotLicense lic, bool nonCommercialUsage)
        {
            Id = transactionId;
            OrganizationInfo = info;
            Request = null;
            License = lic;
            NonCommercialUsage = nonCommercialUsage;
        }

        /// <summary>
        /// License stays null here, so only the request element is written.
        /// </summary>
        public PilotLicenseData(Guid transactionId, OrganizationInfo info, PilotRequest req, bool nonCommercialUsage)
        {
            Id = transactionId;
            OrganizationInfo = info;
            Request = req;
            License = null;
            NonCommercialUsage = nonCommercialUsage;
        }

        public override string ToString()
        {
            return string.Format("LicenseData[{0}, {1}, {2}, {3}]", Id, OrganizationInfo, License, Request);
        }

        public void ToXml(Stream stream)
        {
            // FromTypes returns one serializer per type passed, so index 0 is the one for
            // PilotLicenseData.
            var serializer = XmlSerializer.FromTypes(new[] { typeof(PilotLicenseData) })[0];
            // Entitize writes line breaks in text as character references so they come back
            // unchanged when read.
            var writerSettings = new XmlWriterSettings {NewLineHandling = NewLineHandling.Entitize};
            // Disposing the writer flushes it; XmlWriter.Create leaves the stream open by default,
            // so the caller still owns it.
            using (var writer = XmlWriter.Create(stream, writerSettings))
            {
                // this is boxed here, so the serializer works on a copy of the struct.
                serializer.Serialize(writer, this);
            }
        }

        public static PilotLicenseData FromXml(Stream stream)
        {
            var serializer = XmlSerializer.FromTypes(new[] { typeof(PilotLicenseData) })[0];
            // Must be attached before Deserialize; the handler runs for each element the
            // serializer cannot map to a field.
            serializer.UnknownElement += ReaderOnUnknownElement;
            return (PilotLicenseData) serializer.Deserialize(stream);
        }

        private static void ReaderOnUnknownElement(object sender, XmlElementEventArgs xmlElementEventArgs)
        {
            // Only elements with children are translated; an empty full or trial element is
            // skipped and the target keeps its constructor defaults.
            if (xmlElementEventArgs.Element.Name == "full" && xmlElementEventArgs.Element.HasChildNodes)
            {
                GetDepricatedFullLicense(xmlElementEventArgs);
            }

            if (xmlElementEventArgs.Element.Name == "trial" && xmlElementEventArgs.Element.HasChildNodes)
            {
                GetDepricatedTrialLicense(xmlElementEventArgs);
            }
        }

        private static void GetDepricatedFullLicense(XmlElementEventArgs xmlElementEventArgs)
        {
            var element = xmlElementEventArgs.Element;
            var products = new List<Product>();
            // Products are added in the fixed order 103, 100, 101, 102 whatever their order in the
            // XML, so Equals sees the same sequence for the same set. Example: a pilot-ecm child
            // with text 5 yields one product with code 101 and 5 workplaces.
            if (element["pilot-ice_enterprise"] != null)
            {
                products.Add(new Product
                {
                    LicenseCode = 103,
                    ProductName = "Pilot-ICE Enterprise",
                    Workplaces = int.Parse(element["pilot-ice_enterprise"].InnerText)
                });
            }
            if (element["pilot-ice"] != null)
            {
                products.Add(new Product
                {
                    LicenseCode = 100,
                    ProductName = "Pilot-ICE",
                    Workplaces = int.Parse(element["pilot-ice"].InnerText)
                });
            }
            if (element["pilot-ecm"] != null)
            {
                products.Add(new Product
                {
                    LicenseCode = 101,
                    ProductName = "Pilot-ECM",
                    Workplaces = int.Parse(element["pilot-ecm"].InnerText)
                });
            }
            if (element["storage"] != null)
            {
                products.Add(new Product
                {
                    LicenseCode = 102,
                    ProductName = "3D-Storage",
                    Workplaces = int.Parse(element["storage"].InnerText)
                });
            }

            // The same child can sit under a license or a request, and the target decides how
            // validity_of_update is read: as a date for a license, as a month count for a request.
            if (xmlElementEventArgs.ObjectBeingDeserialized is PilotLicense)
            {
                var l = xmlElementEventArgs.ObjectBeingDeserialized as PilotLicense;
                l.Products = products.ToArray();
                // DateTime.Parse uses the current culture, so the date text must match that
                // culture's format.
                l.ValidTo = DateTime.Parse(element["validity_of_update"].InnerText);
                l.IsTrial = false;
            }
            else
            {
                // Any target that is not a PilotLicense is taken to be a PilotRequest.
                var r = xmlElementEventArgs.ObjectBeingDeserialized as PilotRequest;
                r.Products = products.ToArray();
                r.RequestedMonths = int.Parse(element["validity_of_update"].InnerText);
                r.IsTrial = false;
            }
        }

        private static void GetDepricatedTrialLicense(XmlElementEventArgs xmlElementEventArgs)
        {
            var element = xmlElementEventArgs.Element;
            // A trial grants all four products with zero workplaces, in the same order as the full
            // case.
            var products = new[]
            {
                new Product { LicenseCode = 103, ProductName = "Pilot-ICE Enterprise", Workplaces = 0},
                new Product { LicenseCode = 100, ProductName = "Pilot-ICE", Workplaces = 0},
                new Product { LicenseCode = 101, ProductName = "Pilot-ECM", Workplaces = 0},
                new Product { LicenseCode = 102, ProductName = "3D-Storage", Workplaces = 0}
            };
            if (xmlElementEventArgs.ObjectBeingDeserialized is PilotLicense)
            {
                var l = xmlElementEventArgs.ObjectBeingDeserialized as PilotLicense;
                l.Products = products;
                // trial_period is parsed as a date for a license and as a month count for a
                // request, as in the full case.
                l.ValidTo = DateTime.Parse(element["trial_period"].InnerText);
                l.IsTrial = true;
            }
            else
            {
                var r = xmlElementEventArgs.ObjectBeingDeserialized as PilotRequest;
                r.Products = products;
                r.RequestedMonths = int.Parse(element["trial_period"].InnerText);
                r.IsTrial = true;
            }
        }
    }
}
