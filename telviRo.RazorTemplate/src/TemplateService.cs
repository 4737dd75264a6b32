/*
 * Renders printable documents from Razor templates that have been compiled ahead of time into
 * files in the application's View folder. Callers first set the template name, data model, page
 * size and optional barcode settings, then call one of the Create methods. Each Create method
 * calls GetTemplate, which builds an anonymous model (data, page size, an optional barcode PNG as
 * base64, and the current time) and runs the stored template on it. The HTML is then converted to
 * a PNG bitmap, stream or base64 string, or to a PDF. InitTemplate produces the compiled files
 * that GetTemplate loads.
 */
using System.Diagnostics;
using System.Drawing;
using telviRo.Entity;
using SelectPdf;
using SkiaSharp;
using BarcodeStandard;
using Type = BarcodeStandard.Type;
using telviRo.Model;
using RazorEngineCore;

namespace telviRo.RazorTemplate
{
    public class TemplateService
    {
        private string TemplateName { get; set; } = string.Empty;
        private string TemplateDll { get; set; } = string.Empty;
        /// <summary>
        /// Object passed to the template as "payment"; when it implements IPrintModel, its barcode
        /// fields also supply the barcode image.
        /// </summary>
        public object DataModel { get; set; }
        /// <summary>
        /// Passed to the HTML-to-image converter as its width argument and exposed to the template
        /// as "page".
        /// </summary>
        public int PageSize { get; set; } = 0;
        private DevicePrinters Printer { get; set; }
        /// <summary>
        /// Source of optional barcode font and size settings; when null, CreateBarcodeToBase64 uses
        /// its defaults.
        /// </summary>
        private DevicePrinterMiscModel Misc { get; set; }
        public TemplateService() { }
        public TemplateService(object orderModel)
        {
            DataModel = orderModel;
        }
        /// <summary>
        /// The value must match a file name without extension in the View folder, e.g. "receipt"
        /// loads View/receipt as written by InitTemplate.
        /// </summary>
        public void SetTemplate(string template)
        {
            TemplateDll = template;
            TemplateName = template + ".cshtml";
        }

        public void SetMisc(DevicePrinterMiscModel misc)
        {
            Misc = misc;
        }
        public void SetPageSize(int pageSize)
        {
            PageSize = pageSize;
        }
        public void SetPrinter(DevicePrinters printer)
        {
            Printer = printer;
        }

        /// <summary>
        /// The stream is left open because a GDI+ image created from a stream keeps reading from it
        /// for as long as the Bitmap is in use.
        /// </summary>
        public Bitmap CreateImage()
        {
            string html = GetTemplate();

            CoreHtmlToImage.HtmlConverter converter = new CoreHtmlToImage.HtmlConverter();
            var bytes = converter.FromHtmlString(html, PageSize, CoreHtmlToImage.ImageFormat.Png, 100);
            var ms = new MemoryStream(bytes);
            {
                try
                {
                    return (Bitmap)Image.FromStream(ms);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Failed to create image from HTML template.", ex);
                }
            }
        }

        /// <summary>
        /// The stream wraps the PNG bytes, starting at position 0.
        /// </summary>
        public MemoryStream CreateImageToSteam()
        {
            string html = GetTemplate();

            CoreHtmlToImage.HtmlConverter converter = new CoreHtmlToImage.HtmlConverter();
            var bytes = converter.FromHtmlString(html, PageSize, CoreHtmlToImage.ImageFormat.Png, 100);
            var ms = new MemoryStream(bytes, 0, bytes.Length);
            return ms;
        }
        public string CreateImageToBase64()
        {
            string html = GetTemplate();
            CoreHtmlToImage.HtmlConverter converter = new CoreHtmlToImage.HtmlConverter();
            var bytes = converter.FromHtmlString(html, (int)PageSize, CoreHtmlToImage.ImageFormat.Png, 100);
            string base64String = Convert.ToBase64String(bytes);
            return base64String;
        }

        /// <summary>
        /// pdf_page_size is parsed case-insensitively as a PdfPageSize name, so "letter" and
        /// "Letter" both work; a name the enum lacks makes Enum.Parse throw.
        /// </summary>
        public PdfDocument CreatePdf(int pageWidth = 1024, int pageHeight = 0, string pdf_page_size = "Letter",
            PdfPageOrientation pdf_orientation = PdfPageOrientation.Portrait)
        {

            string html = GetTemplate();

            var converter = new HtmlToPdf();

            var pdf_page_size_t =
                (PdfPageSize) Enum.Parse(typeof(PdfPageSize), pdf_page_size.ToString(), true);
            var pdf_orientation_t = pdf_orientation;

            converter.Options.PdfPageSize = pdf_page_size_t;
            converter.Options.PdfPageOrientation = pdf_orientation_t;
            converter.Options.WebPageWidth = pageWidth;
            converter.Options.WebPageHeight = pageHeight;

            PdfDocument doc = converter.ConvertHtmlString(html);

            return doc;
        }

        /// <summary>
        /// 初始化模板到文件
        /// </summary>
        public void InitTemplate()
        {
            List<dynamic> Models = new List<dynamic>();
            
            // Compiled output is saved next to each source file under its name without extension,
            // the same path GetTemplate loads from.
            string basePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "View");
            DirectoryInfo dir = new DirectoryInfo(basePath);
            FileInfo[] Files = dir.GetFiles("*.cshtml");
            var razorEngine = new RazorEngine();
            // The compilation runs on a background task that is not awaited, so this method
            // returns before the files are written.
            Task.Run(() =>
            {
                foreach (var item in Files)
                {
                    var viewData = File.ReadAllText(item.FullName);
                    var compiledTemplate = razorEngine.Compile(viewData);
                    string name = Path.GetFileNameWithoutExtension(item.Name);
                    compiledTemplate.SaveToFile(Path.Combine(basePath, name));
                }
            });

        }

        /// <summary>
        /// 获取模板
        /// </summary>
        /// <returns></returns>
        private string GetTemplate()
        {
            var Csharp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "View", TemplateDll);
            string OrderBarcodeBase64Data = null;
            // Only one barcode image is produced; each later non-null barcode overwrites the
            // earlier one, so a credit barcode wins over an item barcode, which wins over an order
            // barcode.
            if (DataModel is telviRo.Model.Interface.IPrintModel data)
            {
                //收据条码
                if (data.ReceiptPrintData?.OrderBarcode != null)
                {
                    // Order numbers are left-padded to 14 digits, e.g. "12345" becomes
                    // "00000000012345".
                    OrderBarcodeBase64Data = CreateBarcodeToBase64(data.ReceiptPrintData.OrderBarcode.PadLeft(14, '0'));
                }
                //商品条码
                if (data.ReceiptPrintData?.ItemBarcode != null)
                {
                    OrderBarcodeBase64Data = CreateBarcodeToBase64(data.ReceiptPrintData.ItemBarcode);
                }

                //退货单条码
                if (data.OrderCreditPrintData != null && data.OrderCreditPrintData.OrderCreditBarcode != null)
                {
                    OrderBarcodeBase64Data = CreateBarcodeToBase64(data.OrderCreditPrintData.OrderCreditBarcode.PadLeft(14, '0'));
                }
            }
            // HH gives the 24-hour clock and tt adds the AM/PM designator.
            string Now = DateTime.Now.ToString("yyyy-MM-dd HH:mm tt");
            var modelObject = new 
            {
                IsTest = false,
                page = PageSize,
                payment = DataModel,
                OrderBarcodeBase64 = OrderBarcodeBase64Data,
                now = Now
            };

            string result = string.Empty;
            // On any failure the exception message becomes the returned text, so the Create
            // methods render that message instead of throwing.
            try
            {
                RazorEngine razorEngine = new RazorEngine();
                var compiledTemplate = RazorEngineCompiledTemplate.LoadFromFile(Csharp);
                result = compiledTemplate.Run(modelObject);
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                result = ex.Message;

            }
            return result;
        }


        /// <summary>
        /// 创建条码base64
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private string CreateBarcodeToBase64(string code)
        {
            // A null Misc or Barcode makes the nullable comparison false, so defaults apply; so do
            // zero or negative settings, e.g. Width 0 gives 600.
            var fontSize = Misc?.Barcode?.FontSize > 0 ? Misc.Barcode.FontSize : 40;
            var Width = Misc?.Barcode?.Width > 0 ? Misc.Barcode.Width : 600;
            var Height = Misc?.Barcode?.Height > 0 ? Misc.Barcode.Height : 120;
            var fontFamily = string.IsNullOrEmpty(Misc?.Barcode?.FontFamily)
                ? "Arial"
                : Misc?.Barcode?.FontFamily;
            var paint = new SKFont
            {
                     Typeface = SKTypeface.FromFamilyName(fontFamily, SKFontStyle.Normal), 
                Size = fontSize
            };
            var barcode = new BarcodeStandard.Barcode
            {
                IncludeLabel = true,
                LabelFont = paint,
            };
            // Code128 encoding with the label printed under the bars, using the font built above
            // and the requested pixel size.
            using var inputStream =barcode.Encode(Type.Code128, code, barcode.ForeColor,barcode.BackColor,Width,Height).Encode().AsStream();
            // The encoded image is decoded and encoded again as PNG at quality 100 before being
            // converted to base64.
            var bitmap = SKBitmap.Decode(inputStream);
            using var image = SKImage.FromBitmap(bitmap);
            using var memoryStream = new MemoryStream();
            image.Encode(SKEncodedImageFormat.Png, 100).SaveTo(memoryStream);
            var imageBytes = memoryStream.ToArray();
            return Convert.ToBase64String(imageBytes);
        }
    }
}
