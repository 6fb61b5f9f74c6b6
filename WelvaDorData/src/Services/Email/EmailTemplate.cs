/*
 * Produces the HTML for outgoing emails. Build wraps caller-supplied body HTML in a fixed
 * table-based layout with a logo header, a footer and an optional hidden preheader. OtpEmail,
 * Notification and PasswordChangedEmail each compose their own body and pass it through Build.
 * OtpEmail HTML-encodes the code, Notification encodes only its heading, and PasswordChangedEmail
 * encodes the address. The logo is read once from an embedded resource and inlined as a base64
 * data URI, with a text fallback when no resource is found.
 */
using System.IO;
using System.Linq;
using System.Net;

namespace WelvaDor.Data.Services.Email
{
    /// <summary>
    /// Holds no per-call state, and the cached logo is its only shared field.
    /// </summary>
    public static class EmailTemplate
    {
        /// <summary>
        /// Lazy defers the assembly scan until the first Build call and caches the result for the
        /// process. An empty result is cached too, so a logo in an assembly loaded later is never
        /// picked up.
        /// </summary>
        private static readonly Lazy<string> _logoBase64 = new(LoadLogoBase64);

        /// <summary>
        /// Returns the base64 bytes of the first manifest resource whose name ends in
        /// official_logo.png, ignoring case, or an empty string when none exists.
        /// </summary>
        private static string LoadLogoBase64()
        {
            // Only assemblies already loaded into the current domain are searched, in the order
            // the runtime lists them.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var name = assembly.GetManifestResourceNames()
                    .FirstOrDefault(n => n.EndsWith("official_logo.png", StringComparison.OrdinalIgnoreCase));
                // This assembly has no matching resource, so the scan moves to the next one.
                if (name is null) continue;
                using var stream = assembly.GetManifestResourceStream(name);
                // A name was found but no stream came back, so this is treated the same as no
                // match.
                if (stream is null) continue;
                using var ms = new MemoryStream();
                // The whole image is copied into memory because Convert.ToBase64String needs a
                // byte array.
                stream.CopyTo(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
            // An empty string is the signal LogoImgTag checks to fall back to a text heading.
            return string.Empty;
        }

        /// <summary>
        /// Inlining the image as a data URI means the message carries the logo with no attachment
        /// or external URL, and the height is capped at 60 pixels.
        /// </summary>
        private static string LogoImgTag
        {
            get
            {
                var base64 = _logoBase64.Value;
                // An empty base64 value selects the styled text span. Otherwise the img tag embeds
                // the PNG bytes directly.
                return string.IsNullOrEmpty(base64)
                    ? "<span style=\"font-size:24px;font-weight:bold;color:#ffffff;\">Almetor</span>"
                    : $"<img src=\"data:image/png;base64,{base64}\" alt=\"Almetor\" height=\"60\" style=\"display:block;border:0;max-height:60px;\" />";
            }
        }

        /// <summary>
        /// Wraps <paramref name="bodyHtml"/> in the Almetor branded layout.
        /// Use inline styles throughout — many email clients strip &lt;style&gt; blocks.
        /// </summary>
        public static string Build(string bodyHtml, string preheader = "")
        {
            // The preheader is hidden text that clients show as the inbox preview; the trailing
            // &nbsp;&zwnj; separates it from the body text.
            var preheaderSpan = string.IsNullOrWhiteSpace(preheader)
                ? string.Empty
                : $"<span style=\"display:none;max-height:0;overflow:hidden;mso-hide:all;\">{WebUtility.HtmlEncode(preheader)}&nbsp;&zwnj;</span>";

            // A raw interpolated string with a single $, so every single brace is an interpolation
            // hole. Adding CSS or other literal braces would need the $$ form. bodyHtml is
            // inserted without encoding, so it must already be HTML with any user text encoded, as
            // the builders do. The footer year comes from DateTime.UtcNow at the moment Build
            // runs.
            return $"""
                <!DOCTYPE html>
                <html lang="en">
                <head>
                  <meta charset="UTF-8" />
                  <meta name="viewport" content="width=device-width,initial-scale=1" />
                  <meta http-equiv="X-UA-Compatible" content="IE=edge" />
                  <title>Almetor</title>
                  <!--[if mso]>
                  <noscript><xml><o:OfficeDocumentSettings>
                    <o:PixelsPerInch>96</o:PixelsPerInch>
                  </o:OfficeDocumentSettings></xml></noscript>
                  <![endif]-->
                </head>
                <body style="margin:0;padding:0;background-color:#f4f4f4;font-family:Arial,Helvetica,sans-serif;">
                  {preheaderSpan}

                  <!-- Wrapper -->
                  <table role="presentation" width="100%" cellspacing="0" cellpadding="0" border="0"
                         style="background-color:#f4f4f4;">
                    <tr>
                      <td align="center" style="padding:24px 16px;">

                        <!-- Email card -->
                        <table role="presentation" width="600" cellspacing="0" cellpadding="0" border="0"
                               style="max-width:600px;width:100%;background-color:#ffffff;border-radius:8px;overflow:hidden;box-shadow:0 2px 8px rgba(0,0,0,.08);">

                          <!-- ── Header ────────────────────────────────────── -->
                          <tr>
                            <td align="center"
                                style="background-color:#1a1a2e;padding:24px 32px;">
                              {LogoImgTag}
                            </td>
                          </tr>

                          <!-- ── Body ──────────────────────────────────────── -->
                          <tr>
                            <td style="padding:32px 40px;color:#333333;font-size:15px;line-height:1.6;">
                              {bodyHtml}
                            </td>
                          </tr>

                          <!-- ── Divider ────────────────────────────────────── -->
                          <tr>
                            <td style="padding:0 40px;">
                              <hr style="border:none;border-top:1px solid #eeeeee;margin:0;" />
                            </td>
                          </tr>

                          <!-- ── Footer ────────────────────────────────────── -->
                          <tr>
                            <td align="center"
                                style="padding:20px 40px;font-size:12px;color:#999999;line-height:1.5;">
                              <p style="margin:0 0 4px;">
                                &copy; {DateTime.UtcNow.Year} Almetor. All rights reserved.
                              </p>
                              <p style="margin:0;">
                                Questions? Contact us at
                                <a href="mailto:support@app.example"
                                   style="color:#1a1a2e;text-decoration:none;">support@app.example</a>
                              </p>
                            </td>
                          </tr>

                        </table>
                        <!-- /Email card -->

                      </td>
                    </tr>
                  </table>
                  <!-- /Wrapper -->

                </body>
                </html>
                """;
        }

        // ── Pre-built template builders ───────────────────────────────────────

        /// <summary>Email containing a one-time-password / verification code.</summary>
        public static string OtpEmail(string otp, int expiryMinutes = 5) =>
            Build(
                bodyHtml: $"""
                    <p style="margin:0 0 16px;">Hi,</p>
                    <p style="margin:0 0 24px;">
                      Use the verification code below to reset your Almetor password.
                      This code expires in <strong>{expiryMinutes} minutes</strong>.
                    </p>
                    <table role="presentation" cellspacing="0" cellpadding="0" border="0"
                           style="margin:0 auto 24px;">
                      <tr>
                        <td align="center"
                            style="background-color:#f0f0f0;border-radius:6px;padding:16px 32px;
                                   font-size:32px;font-weight:bold;letter-spacing:8px;color:#1a1a2e;">
                          {WebUtility.HtmlEncode(otp)}
                        </td>
                      </tr>
                    </table>
                    <p style="margin:0 0 8px;font-size:13px;color:#666666;">
                      If you did not request a password reset, please ignore this email.
                    </p>
                    """,
                preheader: $"Your Almetor verification code: {otp}");

        /// <summary>Generic informational email with a heading and body text.</summary>
        public static string Notification(string heading, string messageHtml) =>
            Build(
                bodyHtml: $"""
                    <h2 style="margin:0 0 16px;font-size:20px;color:#1a1a2e;">{WebUtility.HtmlEncode(heading)}</h2>
                    {messageHtml}
                    """,
                preheader: heading);

        /// <summary>Confirmation email sent after a successful password change.</summary>
        public static string PasswordChangedEmail(string email) =>
            Build(
                bodyHtml: $"""
                    <h2 style="margin:0 0 16px;font-size:20px;color:#1a1a2e;">Password Changed</h2>
                    <p style="margin:0 0 12px;font-size:15px;color:#333333;">
                      The password for your Almetor account (<strong>{WebUtility.HtmlEncode(email)}</strong>)
                      was successfully changed.
                    </p>
                    <p style="margin:0 0 12px;font-size:15px;color:#333333;">
                      If you made this change, no further action is needed.
                    </p>
                    <p style="margin:0 0 8px;font-size:13px;color:#666666;">
                      If you did <strong>not</strong> change your password, please contact support immediately
                      and reset your password as soon as possible.
                    </p>
                    """,
                preheader: "Your Almetor password was changed successfully.");
    }
}
