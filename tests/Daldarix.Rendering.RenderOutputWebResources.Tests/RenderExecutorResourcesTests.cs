/*
 * Checks that each embedded web-app archive opens as a zip holding an index.html page containing
 * "<html>", and that the embedded manifest looks like a JSON object naming index.html as its
 * entry.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Daldarix.Rendering.RenderOutputWebResources;
using Xunit;

namespace Daldarix.Rendering.RenderOutputWebResources.Tests
{
    public class RenderExecutorResourcesTests
    {
        [Fact]
        public void EachWebAppZipOpensAndHoldsItsStartPage()
        {
            // Each property is called through a delegate, so every archive gets its own stream,
            // which is disposed after use.
            foreach (var open in new System.Func<Stream>[] { () => RenderExecutorResources.Custom360Zip, () => RenderExecutorResources.PanolensZip, () => RenderExecutorResources.DsxmZip })
            {
                using (var stream = open())
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    var page = zip.GetEntry("index.html");
                    Assert.NotNull(page);
                    using (var reader = new StreamReader(page.Open()))
                        Assert.Contains("<html>", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void DsxmManifestIsReadableJson()
        {
            using (var stream = RenderExecutorResources.DsxmManifest)
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // Trimming first keeps surrounding whitespace or line breaks from failing the
                // brace checks; the text is checked but not fully parsed.
                var text = reader.ReadToEnd().Trim();
                Assert.StartsWith("{", text);
                Assert.EndsWith("}", text);
                Assert.Contains("\"entry\": \"index.html\"", text);
            }
        }
    }
}
