/*
 * Loads a TransXChange XML file into its object model, can validate the same file against an XSD,
 * and converts the model into a PTNetwork. Schema loading problems, malformed XML, and each
 * validation warning or error are appended to the public Exceptions list. That list is never
 * cleared, so repeated checks on one instance accumulate entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Privora.IO.Contract;
using Privora.IO.Contract.Model;
using Privora.IO.Core.Helper.TXCToCIF;

namespace Privora.IO.Core.Importers
{
    public class TransXChangeImporter
    {
        private readonly string _filename;
        private XmlReaderSettings _settings;

        public TransXChangeImporter(string filename)
        {
            _filename = filename;
            Exceptions = new List<Exception>();
        }

        public List<Exception> Exceptions { get; private set; }

        public TransXChange Import(string schemafile = "")
        {
            TransXChange txc;
            try
            {
                var serializer = new XmlSerializer(typeof(TransXChange));
                using (var streamReader = new StreamReader(_filename))
                {
                    txc = (TransXChange)serializer.Deserialize(streamReader);
                }
            }
            catch (InvalidOperationException)
            {
                // Any mismatch reported by XmlSerializer is replaced by a generic exception with a
                // fixed message; the original exception is not kept as its inner exception.
                throw new Exception("File header is not right.");
            }
            // Validation runs only after a successful deserialization, and its findings go to
            // Exceptions rather than stopping the import.
            if (!string.IsNullOrEmpty(schemafile))
                SchemaChecker(schemafile);

            return txc;
        }

        public PTNetwork ExportToCIF(TransXChange txc)
        {
            var converter = new Converter(txc);

            // When the converter reports it cannot convert, a PTNetwork constructed with false is
            // returned and Convert is not called.
            if(!converter.CanConvert())
                return new PTNetwork(false);

            return converter.Convert(false);
        }

        public List<Exception> SchemaChecker(string schemafile)
        {
            _settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };

            LoadTXCSchema(schemafile);

            XmlReader reader = null;

            try
            {
                reader = XmlReader.Create(_filename, _settings);

                // Reading to the end is what drives validation. Because a handler is attached,
                // schema errors reach ValidationEventHandler instead of being thrown.
                while (reader.Read())
                {
                }
            }
            catch (XmlException xml)
            {
                Exceptions.Add(xml);
            }
            catch (Exception exception)
            {
                // Unwraps to the innermost exception, so the recorded entry holds the root cause.
                while (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                Exceptions.Add(exception);
            }
            finally
            {
                reader?.Close();
            }

            return Exceptions;
        }

        private void LoadTXCSchema(string schemafile)
        {
            var schemas = new System.Xml.Schema.XmlSchemaSet();
            try
            {
                schemas.Add(null, schemafile);
            }
            catch (Exception exception)
            {
                while (exception.InnerException != null)
                {
                    exception = exception.InnerException;
                }
                Exceptions.Add(exception);
            }

            // The settings receive the schema set even if adding failed, in which case validation
            // proceeds with whatever schemas did load.
            _settings.Schemas = schemas;
            _settings.ValidationEventHandler += ValidationEventHandler;
        }

        private void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            // Each entry holds the time, file name, severity, message and line number, separated
            // by commas; warnings are recorded as well as errors.
            var exceptionMessage = $"{DateTime.Now.ToShortTimeString()},{_filename},{args.Severity},{args.Message} (Line {args.Exception.LineNumber})";
            Exceptions.Add(new Exception(exceptionMessage));
        }
    }
}
