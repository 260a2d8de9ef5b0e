/*
 * Tests for the shared serialization of Ralvira data objects. They cover XML and JSON round trips
 * through the static and the instance deserialize methods, which members the XML leaves out, and
 * the reuse of XML serializers rather than generating new ones. SampleInvoice fills nested objects
 * and lists so that a round trip has values to lose at every level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvira.Data;
using Xunit;

namespace VeltaLix.Tests
{
    public class DataObjectTests
    {
        private static Invoice SampleInvoice() => new Invoice
        {
            InvoiceID = 9001, InvoiceNumber = "INV-1042", InvoiceType = InvoiceType.CreditMemo,
            Vendor = new Vendor { CompanyName = "Acme Supply", VendorNumber = "V-100", AddressInfo = new Address { Address1 = "1 Main St", City = "Springfield", Zip = "62701" } },
            InvoiceDate = new DateTime(2026, 11, 20), Amount = 1250.75m, Term = "Net 30",
            GLCodes = new List<InvoiceGLCode> { new InvoiceGLCode { GLCodeID = 12, FullGLCode = "6100", GLAmount = 1250.75m } },
            LineItems = new List<InvoiceItem> { new InvoiceItem { Description = "Boxes", Amount = 1250.75m } }
        };

        /// <summary>
        /// The scalar fields are compared as one tuple so a failure shows them all together, and
        /// Assert.Single also fails when a round trip adds or drops list entries.
        /// </summary>
        private static void AssertSameInvoice(Invoice expected, Invoice actual)
        {
            Assert.Equal((expected.InvoiceID, expected.InvoiceNumber, expected.InvoiceType, expected.InvoiceDate, expected.Amount, expected.Term),
                (actual.InvoiceID, actual.InvoiceNumber, actual.InvoiceType, actual.InvoiceDate, actual.Amount, actual.Term));
            Assert.Equal((expected.Vendor.VendorNumber, expected.Vendor.AddressInfo.City), (actual.Vendor.VendorNumber, actual.Vendor.AddressInfo.City));
            Assert.Equal(expected.GLCodes[0].GLCodeID, Assert.Single(actual.GLCodes).GLCodeID);
            Assert.Equal("Boxes", Assert.Single(actual.LineItems).Description);
        }

        [Fact]
        public void Xml_RoundTripKeepsNestedValues_InTheRalviraNamespace()
        {
            var invoice = SampleInvoice();
            string xml = invoice.SerializeToXml(true);

            // The root element carries the default namespace RalviraAPI, and both deserialize
            // paths below must read it back.
            Assert.Contains("xmlns=\"RalviraAPI\"", xml);
            AssertSameInvoice(invoice, DataObject.DeserializeFromXml<Invoice>(xml));
            // IsType checks that the instance overload gives back an Invoice itself and not only a
            // base type.
            AssertSameInvoice(invoice, Assert.IsType<Invoice>(new Invoice().DeserializeFromXml(xml)));

            // Repeated calls reuse the serializers built above instead of emitting new code.
            int generated = GeneratedAssemblies();
            for (int i = 0; i < 3; i++)
                DataObject.DeserializeFromXml<Invoice>(new Invoice().DeserializeFromXml(invoice.SerializeToXml(false)).SerializeToXml(false));
            Assert.Equal(generated, GeneratedAssemblies());
        }

        /// <summary>
        /// Counts the dynamic assemblies that XmlSerializer emits for its generated code; an equal
        /// count after more round trips shows that no further serializers were generated.
        /// </summary>
        private static int GeneratedAssemblies() => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.IsDynamic && a.GetName().Name == "Microsoft.GeneratedCode");

        [Fact]
        public void Xml_LeavesOutIgnoredAndReadOnlyProperties()
        {
            // The XML for GLCode must not contain StatusID and the XML for Customer must not
            // contain its CustomerNumber value, while an Active set to false still reads back as
            // false.
            string xml = new GLCode { FullGLCode = "6100", Active = false }.SerializeToXml(false)
                + new Customer { CompanyName = "Initech", CustomerNumber = "C-7" }.SerializeToXml(false);

            Assert.DoesNotContain("StatusID", xml);
            Assert.DoesNotContain("C-7", xml);
            Assert.False(DataObject.DeserializeFromXml<GLCode>(new GLCode { Active = false }.SerializeToXml(false)).Active);
        }

        [Fact]
        public void DeserializeFromJson_GivesAnObjectOfTheInstancesType()
        {
            var invoice = SampleInvoice();
            IDataObject read = new Invoice().DeserializeFromJson(invoice.SerializeToJson());
            AssertSameInvoice(invoice, Assert.IsType<Invoice>(read));
        }
    }
}
