/*
 * Checks report templates against an XSD schema embedded in the assembly, and turns them into
 * WsrtTemplate objects. The static constructor reads and compiles the schema once into a shared
 * schema set, which every CanLoad call reuses. All CanLoad overloads go through one routine that
 * reads the whole input with a validating reader and collects the error messages. Load chooses a
 * reader by input type, deserializes it with XmlSerializer and then calls UpdateInternalLinks.
 * Load does no schema validation of its own.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Loaders
{
	public class WsrtLoader_2010 : IWsrtLoader
	{
		private const string NAMESPACE_URI = "http://tempuri.org/ValidationSchema2010.xsd";

		private const string SCHEMA_PATH =
			"Draveno.Cyrovel.Velbevo.Reports.Resources.Xsd.ValidationSchema2010.xsd";


		private static readonly XmlSchemaSet s_SchemaSet;

		#region IWsrtLoader Members

		static WsrtLoader_2010()
		{
			s_SchemaSet = new XmlSchemaSet();
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SCHEMA_PATH))
			{
				XmlSchema schema = XmlSchema.Read(stream, StaticValidationCallback);
				s_SchemaSet.Add(schema);
			}
			s_SchemaSet.Compile();
		}

		public bool CanLoad(string template, out string validationErrors)
		{
			return CanLoadInternal(template, out validationErrors);
		}

		public bool CanLoad(Stream template, out string validationErrors)
		{
			return CanLoadInternal(template, out validationErrors);
		}

		public bool CanLoad(TextReader template, out string validationErrors)
		{
			return CanLoadInternal(template, out validationErrors);
		}

		private bool CanLoadInternal(object template, out string validationErrors)
		{
			var settings = new XmlReaderSettings
				{
					ValidationType = ValidationType.Schema,
					Schemas = s_SchemaSet
				};

			bool isValid = true;
			string errors = string.Empty;
			// Only Error severity marks the template invalid; warnings are ignored. Each error
			// adds one line of text, starting with its line and column.
			settings.ValidationEventHandler += (sender, args) =>
				{
					if (args.Severity == XmlSeverityType.Error)
					{
						errors += string.Format("[Строка: {0}, столбец {1}] {2}{3}",
							args.Exception.LineNumber, args.Exception.LinePosition,
							args.Message, Environment.NewLine);
						isValid = false;
					}
				};

			var nsmgr = new XmlNamespaceManager(new NameTable());
			// Maps the empty prefix to the schema namespace, so unprefixed elements resolve to
			// that namespace even when the document declares no xmlns.
			nsmgr.AddNamespace(string.Empty, NAMESPACE_URI);
			var context = new XmlParserContext(null, nsmgr, null, XmlSpace.None);

			XmlReader reader = null;
			try
			{
				if (template is string)
				{
					reader = XmlReader.Create(new StringReader((string) template), settings, context);
				}
				else if (template is Stream)
				{
					reader = XmlReader.Create((Stream) template, settings, context);
				}
				else if (template is TextReader)
				{
					reader = XmlReader.Create((TextReader) template, settings, context);
				}

				if (reader == null)
				{
					throw new InvalidOperationException(
						"неподдерживаемый тип: " + template.GetType());
				}

				// Reading every node is what drives validation; the event handler above collects
				// the results while the read runs.
				while (reader.Read()) { }
			}
			finally
			{
				// XmlReaderSettings.CloseInput defaults to false, so closing this reader leaves a
				// caller's Stream or TextReader open.
				if (reader != null)
				{
					reader.Close();
				}
			}

			validationErrors = errors;
			return isValid;
		}

		private static void StaticValidationCallback(object sender, ValidationEventArgs e)
		{
		}

		public WsrtTemplate Load(object template)
		{
			XmlReader reader = null;
			try
			{
				if (template is string)
				{
					// Unlike CanLoad, a string here goes to XmlReader.Create(string), which treats
					// it as a URI rather than as XML text.
					reader = XmlReader.Create(template as string);
				}
				else if (template is Stream)
				{
					reader = XmlReader.Create(template as Stream);
				}
				else if (template is TextReader)
				{
					reader = XmlReader.Create(template as TextReader);
				}

				if (reader == null)
				{
					throw new InvalidOperationException(
						"неподдерживаемый тип: " + template.GetType());
				}

				return LoadByReader(reader);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
		}

		private static WsrtTemplate LoadByReader(XmlReader reader)
		{
			var serializer = new XmlSerializer(typeof (WsrtTemplate));

			var template = (WsrtTemplate) serializer.Deserialize(reader);
			// UpdateInternalLinks is called on every deserialized template before it is returned.
			template.UpdateInternalLinks();
			return template;
		}

		#endregion
	}
}
