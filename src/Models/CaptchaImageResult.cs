using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Mvc;

namespace LanleRia.Models
{
    /// <summary>A PNG of a random string, which is kept in Session["captchastring"].</summary>
    public class CaptchaImageResult : ActionResult
    {
        public override void ExecuteResult(ControllerContext context)
        {
            string captchastring = BLL.Common.GetRandomString(6);
            context.HttpContext.Session["captchastring"] = captchastring;
            using (var image = new Bitmap(140, 40))
            using (var graphics = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 20))
            using (var stream = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString(captchastring, font, Brushes.Black, 8, 4);
                image.Save(stream, ImageFormat.Png);
                context.HttpContext.Response.ContentType = "image/png";
                stream.WriteTo(context.HttpContext.Response.OutputStream);
            }
        }
    }
}
