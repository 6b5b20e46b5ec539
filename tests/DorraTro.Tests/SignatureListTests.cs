using System;
using System.IO;
using System.Runtime.Serialization;
using DorraTro.ViewModel;
using Xunit;

namespace DorraTro.Tests
{
    public class SignatureListTests
    {
        [Fact]
        public void EnvelopedInvoiceWithoutBuyerSectionOrTaxCodeListsNoSignature()
        {
            // The same path as the model's: the test host's BaseDirectory may lack its trailing separator.
            string invoiceTemp = AppDomain.CurrentDomain.BaseDirectory + "InvoiceTemp.xml";
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples", "TDiep.xml"), invoiceTemp, true);
            // The constructor also builds the window commands, which need WPF; DocCertInFile is what it runs first.
            DSTokenModel model = (DSTokenModel)FormatterServices.GetUninitializedObject(typeof(DSTokenModel));
            model.DocCertInFile();
            Assert.Empty(model.CertList);
            Assert.StartsWith("<HDon>", File.ReadAllText(invoiceTemp));
        }
    }
}
