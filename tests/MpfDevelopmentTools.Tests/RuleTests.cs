/*
 * Checks add-in helpers directly, without a host: how a procedure record extracts its input XSD
 * from its stored schema, how namespace declarations are stripped from a string, how a request
 * object tracks its error state across calls, and what sample XML is generated from a schema. Each
 * test builds its input inline and asserts exact output.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using Microsoft.Provisioning.Sdk.Addin;
using Microsoft.Provisioning.Sdk.Addin.SchemaSample;
using Xunit;

namespace MpfDevelopmentTools.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// A minimal XSD, used both as the content of the stored schema and as the expected
        /// extraction.
        /// </summary>
        private const string Xsd = "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\"><xs:element name=\"executeData\" /></xs:schema>";

        [Fact]
        public void InputSchemaIsTheXsdInsideTheStoredSchema()
        {
            // When the stored text wraps an XSD in a Schema element, the inner xs:schema markup
            // comes back exactly; text that is not XML comes back unchanged.
            Assert.Equal(Xsd, new MpfProcedure("p", null, null, "<Schema>" + Xsd + "</Schema>", null).InputSchema);
            Assert.Equal("not xml", new MpfProcedure("p", null, null, "not xml", null).InputSchema);
        }

        [Fact]
        public void OnlyAnXsdIsAnInputSchema()
        {
            Assert.True(new MpfProcedure("p", null, null, "<Schema>" + Xsd + "</Schema>", null).HasInputSchema);
            // An XDR schema inside the Schema element does not count as an input schema, and
            // neither does an empty string.
            Assert.False(new MpfProcedure("p", null, null, "<Schema xmlns=\"urn:schemas-microsoft-com:xml-data\"><ElementType name=\"executeData\" /></Schema>", null).HasInputSchema);
            Assert.False(new MpfProcedure("p", null, null, string.Empty, null).HasInputSchema);
        }

        [Fact]
        public void RemoveNamespaceFromStringRemovesEveryDeclaration()
        {
            // Only declarations that begin with the given text, default xmlns=" here, are removed,
            // including the nested one on b. The space before each removed declaration stays, and
            // the prefixed xsi declaration is kept.
            Assert.Equal(
                "<a ><b  xmlns:xsi=\"urn:i\" /></a>",
                Utilities.RemoveNamespaceFromString("<a xmlns=\"urn:a\"><b xmlns=\"urn:b\" xmlns:xsi=\"urn:i\" /></a>", "xmlns=\""));
        }

        [Fact]
        public void AFailedRequestGivesTheEnginesErrorResponse()
        {
            MpfRequest request = new MpfRequest();
            XmlDocument requestXml = new XmlDocument();
            requestXml.LoadXml("<request><data /></request>");

            // The request has no procedure element, so it fails and the engine's response carries
            // an errorContext.
            XmlDocument response = request.SubmitRequest(requestXml, true);

            Assert.True(request.RequestFailed);
            Assert.Equal("The request names no procedure to execute.", request.ErrorString);
            Assert.NotNull(response.SelectSingleNode("/response/errorContext"));

            // a later request that succeeds on the same instance reports no failure
            requestXml.LoadXml("<request><procedure><execute namespace='Sample' procedure='Greet' /></procedure></request>");
            // Reusing the same instance resets the failure flag and clears ErrorString to empty
            // instead of keeping the earlier message.
            request.SubmitRequest(requestXml, true);
            Assert.False(request.RequestFailed);
            Assert.Empty(request.ErrorString);
        }

        [Fact]
        public void SampleHasTheFirstChoiceAndEnumerationValueAndStopsAtRecursion()
        {
            XmlSchemaSet schemas = new XmlSchemaSet();
            // The schema combines a choice, an enumeration, an optional recursive reference back
            // to executeData, simple content restricted to one enumeration, a fixed value and a
            // boolean attribute on the root.
            schemas.Add(null, XmlReader.Create(new StringReader(
                "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'>" +
                "<xs:element name='executeData'><xs:complexType><xs:sequence>" +
                "<xs:choice><xs:element name='user' type='xs:string' /><xs:element name='group' type='xs:string' /></xs:choice>" +
                "<xs:element name='plan'><xs:simpleType><xs:restriction base='xs:string'><xs:enumeration value='Gold' /><xs:enumeration value='Silver' /></xs:restriction></xs:simpleType></xs:element>" +
                "<xs:element ref='executeData' minOccurs='0' />" +
                "<xs:element name='tier'><xs:complexType><xs:simpleContent><xs:restriction base='tagged'><xs:enumeration value='Basic' /></xs:restriction></xs:simpleContent></xs:complexType></xs:element>" +
                "<xs:element name='version' type='tagged' fixed='2' />" +
                "</xs:sequence><xs:attribute name='enabled' type='xs:boolean' /></xs:complexType></xs:element>" +
                "<xs:complexType name='tagged'><xs:simpleContent><xs:extension base='xs:string'><xs:attribute name='tag' type='xs:string' /></xs:extension></xs:simpleContent></xs:complexType></xs:schema>")));
            StringBuilder sample = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sample, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // The root name passed in is empty, yet the output starts at executeData, the
                // schema's only global element.
                new XmlSampleGenerator(schemas, XmlQualifiedName.Empty).WriteXml(writer);
            }

            // In the output, the choice takes user, plan takes Gold, the recursive executeData is
            // skipped, tier gets Basic with its inherited tag attribute, version gets the fixed 2,
            // and the enabled attribute gets true; string elements hold their own name.
            Assert.Equal(
                "<executeData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" enabled=\"true\"><user>user</user><plan>Gold</plan><tier tag=\"tag\">Basic</tier><version tag=\"tag\">2</version></executeData>",
                sample.ToString());
        }
    }
}
