/*
 * Writes an example XML instance of one global element of a schema set. WriteXml compiles the set
 * and picks the requested element, or the first one enumerated when the name is empty. It writes
 * that element with an xsi declaration and passes its body to WriteContent. WriteContent writes
 * the attributes, then either a text value or the content particle. WriteParticle writes every
 * item of a sequence or all, but only the first branch of a choice. Values come from a fixed
 * value, then a default value, then SampleValue. elementsBeingWritten is a stack of the elements
 * currently open, and it stops recursive declarations.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

namespace Microsoft.Provisioning.Sdk.Addin.SchemaSample
{
    /// <summary>
    /// Writes a sample instance of an element declared in a schema set: its attributes and child elements
    /// with sample values by type.
    /// </summary>
    public class XmlSampleGenerator
    {
        private XmlSchemaSet schemaSet;
        private XmlQualifiedName rootElementName;
        /// <summary>
        /// Holds the qualified names of open elements from the root down; WriteContent pushes on
        /// entry and pops at exit.
        /// </summary>
        private List<XmlQualifiedName> elementsBeingWritten = new List<XmlQualifiedName>();

        /// <summary>
        /// Creates a generator for the element rootElementName of the schema set
        /// </summary>
        /// <param name="schemaSet">The schemas</param>
        /// <param name="rootElementName">The element to write; Empty means the first global element of the set</param>
        public XmlSampleGenerator(XmlSchemaSet schemaSet, XmlQualifiedName rootElementName)
        {
            this.schemaSet = schemaSet;
            this.rootElementName = rootElementName;
        }

        /// <summary>
        /// Writes the sample, with the schema instance namespace declared on its root element
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // Compiling fills ElementSchemaType, AttributeUses and ContentTypeParticle, which
            // everything below reads.
            schemaSet.Compile();
            foreach (XmlSchemaElement element in schemaSet.GlobalElements.Values)
            {
                // An empty name matches the first element enumerated; otherwise both local name
                // and namespace must match.
                if (rootElementName.IsEmpty || element.QualifiedName == rootElementName)
                {
                    writer.WriteStartElement(element.QualifiedName.Name, element.QualifiedName.Namespace);
                    // Binds the xsi prefix to the schema-instance namespace on the root element.
                    writer.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
                    WriteContent(writer, element);
                    writer.WriteEndElement();
                    // Flushes so a caller reading the underlying stream sees the whole sample.
                    writer.Flush();
                    return;
                }
            }
            // Reached when no global element matches, including when the set declares none.
            throw new ArgumentException("The schemas declare no element " + rootElementName);
        }

        private void WriteContent(XmlWriter writer, XmlSchemaElement element)
        {
            // Pushes before the children are written, so WriteParticle can skip a descendant with
            // the same name.
            elementsBeingWritten.Add(element.QualifiedName);
            // A simple-typed element gives null here, so it gets no attributes and only a text
            // value.
            XmlSchemaComplexType complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType != null)
            {
                foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
                {
                    // Required and optional attributes are both written; only prohibited ones are
                    // skipped.
                    if (attribute.Use != XmlSchemaUse.Prohibited)
                    {
                        // For example, an xs:int attribute with no fixed or default value gets 1.
                        writer.WriteAttributeString(attribute.QualifiedName.Name, attribute.QualifiedName.Namespace,
                            attribute.FixedValue ?? attribute.DefaultValue ?? SampleValue(attribute.AttributeSchemaType, attribute.QualifiedName.Name));
                    }
                }
            }

            // Text-only complex types, i.e. simple content with attributes, get text after their
            // attributes; element-only, mixed and empty content go to the particle, and an empty
            // particle writes nothing.
            if (complexType == null || complexType.ContentType == XmlSchemaContentType.TextOnly)
            {
                writer.WriteString(element.FixedValue ?? element.DefaultValue ?? SampleValue(element.ElementSchemaType, element.QualifiedName.Name));
            }
            else
            {
                WriteParticle(writer, complexType.ContentTypeParticle);
            }
            // Pops this element, so the same declaration can be written again outside this branch,
            // e.g. as a later sibling.
            elementsBeingWritten.RemoveAt(elementsBeingWritten.Count - 1);
        }

        /// <summary>
        /// Writes the elements of a particle: each of a sequence or all, the first of a choice
        /// </summary>
        private void WriteParticle(XmlWriter writer, XmlSchemaParticle particle)
        {
            XmlSchemaElement element = particle as XmlSchemaElement;
            // Occurrence bounds are not read: an element is written once whether minOccurs is 0 or
            // maxOccurs is unbounded.
            if (element != null)
            {
                // a recursive declaration is written once
                if (!elementsBeingWritten.Contains(element.QualifiedName))
                {
                    writer.WriteStartElement(element.QualifiedName.Name, element.QualifiedName.Namespace);
                    WriteContent(writer, element);
                    writer.WriteEndElement();
                }
            }
            else if (particle is XmlSchemaChoice)
            {
                // Choice is tested before XmlSchemaGroupBase because it derives from it; in the
                // other order every branch would be written.
                XmlSchemaChoice choice = (XmlSchemaChoice)particle;
                if (choice.Items.Count > 0)
                {
                    // Only the first branch is written, e.g. a choice of a or b gives a; an empty
                    // choice writes nothing.
                    WriteParticle(writer, (XmlSchemaParticle)choice.Items[0]);
                }
            }
            else if (particle is XmlSchemaGroupBase)
            {
                // Sequence and all: every item in declaration order. An xs:any particle matches no
                // branch above and is skipped.
                foreach (XmlSchemaParticle item in ((XmlSchemaGroupBase)particle).Items)
                {
                    WriteParticle(writer, item);
                }
            }
        }

        /// <summary>
        /// The first enumeration value of the type or of a type it derives from, else a sample value of its built-in type
        /// </summary>
        private static string SampleValue(XmlSchemaType type, string name)
        {
            // Walks up through the base types, so an enumeration from a base restriction is still
            // found when a derived type adds, for example, only a length facet.
            for (XmlSchemaType baseType = type; baseType != null; baseType = baseType.BaseXmlSchemaType)
            {
                XmlSchemaObjectCollection facets = RestrictionFacets(baseType);
                if (facets != null)
                {
                    foreach (XmlSchemaObject facet in facets)
                    {
                        if (facet is XmlSchemaEnumerationFacet)
                        {
                            // The first enumeration facet on the nearest type that has any wins.
                            return ((XmlSchemaEnumerationFacet)facet).Value;
                        }
                    }
                }
            }

            // Falls back on the built-in type code. Every numeric code gets 1, except negative and
            // non-positive integers, which need -1 to be valid.
            switch (type.Datatype.TypeCode)
            {
                case XmlTypeCode.Boolean:
                    return "true";
                case XmlTypeCode.Decimal:
                case XmlTypeCode.Float:
                case XmlTypeCode.Double:
                case XmlTypeCode.Integer:
                case XmlTypeCode.NonNegativeInteger:
                case XmlTypeCode.PositiveInteger:
                case XmlTypeCode.Long:
                case XmlTypeCode.Int:
                case XmlTypeCode.Short:
                case XmlTypeCode.Byte:
                case XmlTypeCode.UnsignedLong:
                case XmlTypeCode.UnsignedInt:
                case XmlTypeCode.UnsignedShort:
                case XmlTypeCode.UnsignedByte:
                    return "1";
                case XmlTypeCode.NegativeInteger:
                case XmlTypeCode.NonPositiveInteger:
                    return "-1";
                case XmlTypeCode.DateTime:
                    // The dates and times are fixed placeholders in valid lexical form, with no
                    // time zone.
                    return "2006-01-01T00:00:00";
                case XmlTypeCode.Date:
                    return "2006-01-01";
                case XmlTypeCode.Time:
                    return "00:00:00";
                case XmlTypeCode.Duration:
                    return "P1D";
                // Both binary forms encode a single zero byte.
                case XmlTypeCode.HexBinary:
                    return "00";
                case XmlTypeCode.Base64Binary:
                    return "AA==";
                default:
                    // Strings and other unlisted types get the node's local name, e.g.
                    // <title>title</title>.
                    return name;
            }
        }

        /// <summary>
        /// The facets of a simple type's restriction, or of a complex type's restriction of its simple content
        /// </summary>
        private static XmlSchemaObjectCollection RestrictionFacets(XmlSchemaType type)
        {
            // Among simple types, only a restriction carries facets; list and union types give
            // null.
            XmlSchemaSimpleType simpleType = type as XmlSchemaSimpleType;
            if (simpleType != null)
            {
                XmlSchemaSimpleTypeRestriction restriction = simpleType.Content as XmlSchemaSimpleTypeRestriction;
                return restriction == null ? null : restriction.Facets;
            }

            XmlSchemaComplexType complexType = type as XmlSchemaComplexType;
            // Among complex types, only a simple-content restriction carries facets; extensions,
            // complex content and types without a content model give null.
            XmlSchemaSimpleContentRestriction contentRestriction = complexType == null || complexType.ContentModel == null ? null : complexType.ContentModel.Content as XmlSchemaSimpleContentRestriction;
            return contentRestriction == null ? null : contentRestriction.Facets;
        }
    }
}
