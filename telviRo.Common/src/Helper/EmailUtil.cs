/*
 * Sends one plain-text email with one attachment: either an in-memory bitmap written as PNG, or a
 * file from disk. Both overloads build the body and hand it to Send. Send reads the SMTP account
 * from the SettingEmail table on every call, so changed settings apply to the next message without
 * a restart.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using telviRo.Common.DB;
using telviRo.Entity;

namespace telviRo.Common.Helper
{
    /// <summary>
    /// 用 setting_email 中的 SMTP 设置发邮件
    /// </summary>
    public class EmailUtil
    {
        public void SmtpForEmail(string toName, string toEmail, string subject, string body, Bitmap image, string imageName)
        {
            var builder = new BodyBuilder { TextBody = body };
            using (var stream = new MemoryStream())
            {
                // The bitmap is encoded into memory and copied out with ToArray before the stream
                // is disposed. The attachment is named imageName plus ".png".
                image.Save(stream, ImageFormat.Png);
                builder.Attachments.Add(imageName + ".png", stream.ToArray(), new ContentType("image", "png"));
            }
            Send(toName, toEmail, subject, builder);
        }

        public void SmtpForEmail(string toName, string toEmail, string subject, string body, string filePath)
        {
            var builder = new BodyBuilder { TextBody = body };
            // MimeKit reads the file at filePath and names the attachment after it.
            builder.Attachments.Add(filePath);
            Send(toName, toEmail, subject, builder);
        }

        private static void Send(string toName, string toEmail, string subject, BodyBuilder builder)
        {
            // Takes one row from SettingEmail. The lines below read it without a null check, so a
            // row must exist.
            var setting = MySqlORM.DB.Select<SettingEmail>().ToOne();
            var message = new MimeMessage();
            // The sender's display name falls back to the Sender address when Name is null. The
            // recipient's name falls back to toEmail the same way.
            message.From.Add(new MailboxAddress(setting.Name ?? setting.Sender, setting.Sender));
            message.To.Add(new MailboxAddress(toName ?? toEmail, toEmail));
            message.Subject = subject;
            message.Body = builder.ToMessageBody();
            using var client = new SmtpClient();
            // With IsSSL set, port 465 opens TLS at once and every other port upgrades with
            // STARTTLS. Without IsSSL the connection is unencrypted.
            client.Connect(setting.Smtp, setting.Port, setting.IsSSL ? (setting.Port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls) : SecureSocketOptions.None);
            // An empty or null Username sends without logging in.
            if (!string.IsNullOrEmpty(setting.Username)) client.Authenticate(setting.Username, setting.Password);
            client.Send(message);
            client.Disconnect(true);
        }
    }
}
