/*
 * Runs each sample XML file through an XSLT stylesheet, with both files read from beside the test
 * assembly. Each test then checks that a known piece of text appears in the HTML output.
 */
using System;
using System.IO;
using System.Xml.Xsl;
using Xunit;

namespace DorraTro.Tests
{
    public class StylesheetTests
    {
        [Theory]
        [InlineData("GTGT.xslt", "HDon.xml", "Bút bi xanh")]
        [InlineData("BanHang.xslt", "HDon.xml", "Công ty Người Mua")]
        [InlineData("PXK.xslt", "HDon.xml", "1.100.000")]
        [InlineData("CTu.xslt", "CTu.xml", "Nguyễn Văn Nộp")]
        [InlineData("Mau01.xslt", "TKhai.xml", "01/ĐKTĐ-HĐĐT")]
        [InlineData("Mau04.xslt", "TBao.xml", "04/SS-HĐĐT")]
        [InlineData("Mau04_TBCQT.xslt", "TBao.xml", "Viết sai tên người mua")]
        [InlineData("BBan.xslt", "BBan.xml", "BIÊN BẢN HỦY HOÁ ĐƠN")]
        public void StylesheetRendersItsSample(string stylesheet, string sample, string expected)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // A GUID-named file in the temp folder stops theory cases from writing to the same
            // output file.
            string html = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".html");
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(Path.Combine(baseDirectory, "Xslt", stylesheet));
            transform.Transform(Path.Combine(baseDirectory, "Samples", sample), html);
            try
            {
                Assert.Contains(expected, File.ReadAllText(html));
            }
            finally
            {
                // The file is deleted even when the assertion fails, so test runs leave no output
                // files behind in the temp folder.
                File.Delete(html);
            }
        }
    }
}
