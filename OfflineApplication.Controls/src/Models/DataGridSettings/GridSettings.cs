/*
 * A per-user singleton, created on first use, that holds column-width settings for report
 * templates, keyed by a code derived from each template. The first access to Instance loads an XML
 * file from the user's application-data folder, or writes an empty one if the file is missing. The
 * settings are saved again when the application exits. GetTemplateSettings creates an empty
 * TemplateSettings for a template not seen before, so callers always get an object back.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings
{
    #region Using Directives
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
    #endregion

    public sealed class GridSettings
    {
        #region static field & properties
        private static readonly string _docName = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ESSO"),
            string.Concat(System.Security.Principal.WindowsIdentity.GetCurrent().Name.Replace("\\", "_"), "_GridSettings.xml"));

        private static GridSettings _instance;

        /// <summary>
        /// Load runs once, on the first access only.
        /// </summary>
        public static GridSettings Instance
        {
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                _instance = new GridSettings();
                _instance.Load();

                return _instance;
            }
        }
        #endregion

        #region fields

        private readonly SerializableDictionary<string, TemplateSettings> _templatesSettings
            = new SerializableDictionary<string, TemplateSettings>();
        #endregion

        #region Constructors
        private GridSettings()
        {
            // Changes made through TemplateSettings reach disk only at application exit or through
            // an explicit Save.
            Application.ApplicationExit += Application_ApplicationExit;
        }

        ~GridSettings()
        {
            Application.ApplicationExit -= Application_ApplicationExit;
        }
        #endregion

        #region event handlers
        private void Application_ApplicationExit(object sender, EventArgs e)
        {
            Save();
        }
        #endregion

        public TemplateSettings GetTemplateSettings(Template template)
        {
            var templateCode = GetTemplateCode(template);

            if (!_templatesSettings.ContainsKey(templateCode))
            {
                _templatesSettings.Add(templateCode, new TemplateSettings(template));
            }

            return _templatesSettings[templateCode];
        }

        private static string GetTemplateCode(Template template)
        {
            // On OS version 5.1 the code is the decimal GetHashCode of the template hash string.
            // Elsewhere it is the hex SHA-256 of the template hash followed by the hex SHA-256 of
            // the template code, 128 characters in all.
            if (Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1)
            {
                return template.WsrBody.GetTemplateHash().GetHashCode().ToString();
            }

            var crypt = new SHA256CryptoServiceProvider();
            var hashString = string.Empty;

            hashString = crypt.ComputeHash(Encoding.ASCII.GetBytes(template.WsrBody.GetTemplateHash()))
                              .Aggregate(hashString, (current, theByte) => current + theByte.ToString("x2"));

            return crypt.ComputeHash(Encoding.ASCII.GetBytes(template.Code.ToString()))
                        .Aggregate(hashString, (current, theByte) => current + theByte.ToString("x2"));
        }

        #region IO
        public void Load()
        {
            if (File.Exists(_docName))
            {
                using (XmlReader xmlReader = XmlReader.Create(_docName))
                {
                    _templatesSettings.ReadXml(xmlReader);
                }
            }
            else
            {
                Save();
            }
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_docName));
            using (var sw = XmlWriter.Create(_docName))
            {
                _templatesSettings.WriteXml(sw);
            }
        }

        #endregion
    }
}
