using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Lanletec.Core.LicenseLibrary.Validation;

namespace Lanletec.Core.LicenseLibrary
{
    public enum LicenseType
    {
        Standard,

        Demo
    }

    /// <summary>
    /// A signed license read from XML text of this form:
    /// <code>
    /// &lt;License&gt;
    ///   &lt;Id&gt;GUID&lt;/Id&gt;
    ///   &lt;Type&gt;Standard|Demo&lt;/Type&gt;
    ///   &lt;Expiration&gt;2030-12-31T00:00:00&lt;/Expiration&gt;
    ///   &lt;Number&gt;text&lt;/Number&gt;
    ///   &lt;Product Name="text" Version="text" /&gt;
    ///   &lt;Quantity&gt;&lt;Feature Name="FileServers"&gt;5&lt;/Feature&gt;...&lt;/Quantity&gt;
    ///   &lt;Signature&gt;base64&lt;/Signature&gt;
    /// &lt;/License&gt;
    /// </code>
    /// The signature is a DER-encoded ECDSA (SHA-256) signature over the UTF-8 bytes of
    /// <see cref="GetSignedData"/>.
    /// </summary>
    public class License
    {
        private readonly XElement _root;

        private License(XElement root)
        {
            _root = root;
        }

        public Guid Id { get; private set; }
        public LicenseType Type { get; private set; }
        public DateTime Expiration { get; private set; }
        public string Number { get; private set; }
        public Product Product { get; private set; }
        public LicenseQuantity Quantity { get; private set; }

        /// <summary>
        /// The Signature element's text, or null when the license has none.
        /// </summary>
        internal string Signature
        {
            get { return (string)_root.Element("Signature"); }
        }

        /// <summary>
        /// Throws FormatException when the text is not a license document.
        /// </summary>
        public static License Load(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new FormatException("Invalid license: the text is empty");

            XElement root;
            try
            {
                root = XElement.Parse(text);
            }
            catch (XmlException ex)
            {
                throw new FormatException("Invalid license: the text is not XML (" + ex.Message + ")", ex);
            }
            if (root.Name != "License")
                throw new FormatException("Invalid license: the root element is not <License>");

            var license = new License(root);
            var product = Required(root, "Product");
            try
            {
                license.Id = Guid.Parse(Required(root, "Id").Value);
                license.Type = (LicenseType)Enum.Parse(typeof(LicenseType), Required(root, "Type").Value);
                license.Expiration = XmlConvert.ToDateTime(Required(root, "Expiration").Value, XmlDateTimeSerializationMode.Local);
                license.Quantity = new LicenseQuantity((root.Element("Quantity") ?? new XElement("Quantity"))
                    .Elements("Feature")
                    .ToDictionary(x => RequiredAttribute(x, "Name"), x => int.Parse(x.Value)));
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new FormatException("Invalid license: " + ex.Message, ex);
            }
            license.Number = Required(root, "Number").Value;
            license.Product = new Product(RequiredAttribute(product, "Name"), RequiredAttribute(product, "Version"));
            return license;
        }

        public LicenseValidator Validate()
        {
            return new LicenseValidator(this);
        }

        /// <summary>
        /// The signed text: the License element without its Signature element, serialized without
        /// formatting (whitespace between elements is dropped on Load).
        /// </summary>
        internal string GetSignedData()
        {
            var copy = new XElement(_root);
            copy.Elements("Signature").Remove();
            return copy.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Required(XElement parent, string name)
        {
            var element = parent.Element(name);
            if (element == null)
                throw new FormatException(string.Format("Invalid license: <{0}> has no <{1}> element", parent.Name, name));
            return element;
        }

        private static string RequiredAttribute(XElement element, string name)
        {
            var attribute = element.Attribute(name);
            if (attribute == null)
                throw new FormatException(string.Format("Invalid license: <{0}> has no {1} attribute", element.Name, name));
            return attribute.Value;
        }
    }

    public class Product
    {
        public Product(string name, string version)
        {
            Name = name;
            Version = version;
        }

        public string Name { get; private set; }
        public string Version { get; private set; }
    }

    /// <summary>
    /// Licensed counts by feature name (the Quantity/Feature elements).
    /// </summary>
    public class LicenseQuantity
    {
        private readonly IDictionary<string, int> _features;

        public LicenseQuantity(IDictionary<string, int> features)
        {
            _features = features;
        }

        /// <summary>
        /// Returns 0 for a feature the license does not name.
        /// </summary>
        public int Get(string key)
        {
            int value;
            return _features.TryGetValue(key, out value) ? value : 0;
        }
    }
}
