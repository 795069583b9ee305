/*
 * Describes one provisioning procedure for display in a PropertyGrid, and carries procedures in
 * tree events. MpfProcedure holds the name, invoke XML, description and both schemas passed to its
 * constructor, plus a namespace name and id assigned afterwards. It exposes these as read-only
 * browsable properties grouped into the General and Schemas categories. The schema getters pull
 * the inner xs:schema element out of a wrapper document, and the Has… flags classify the stored
 * strings by text search alone. ProcedureTreeNodeEventArgs wraps one MpfProcedure so event
 * handlers can reach it.
 */
using System;
using System.ComponentModel;
using System.Xml;

namespace Microsoft.Provisioning.Sdk.Addin
{
    /// <summary>
    /// Holds the procedure object
    /// </summary>
    internal class ProcedureTreeNodeEventArgs : EventArgs
    {
        /// <summary>
        /// Remains null when the args are built with the parameterless constructor.
        /// </summary>
        private MpfProcedure procedure;

        internal ProcedureTreeNodeEventArgs()
        {
        }

        internal ProcedureTreeNodeEventArgs(MpfProcedure procedure)
        {
            this.procedure = procedure;
        }

        /// <summary>
        /// The procedure this event refers to
        /// </summary>
        internal MpfProcedure Procedure
        {
            get { return procedure; }
        }
        
    }

    /// <summary>
    /// Deriving from CustomTypeDescriptor lets the ComponentName override below supply the name a
    /// property grid shows; the attributes on each property control its category, label and whether
    /// it is listed at all.
    /// </summary>
    public class MpfProcedure : CustomTypeDescriptor 
    {
        private string procedureName;
        private string invokeXml;
        private string description;
        private string inputSchema;
        private string outputSchema;
        private string namespaceName;
        private int namespaceId;

        /// <summary>
        /// The namespace fields are not set here, so NamespaceName stays null and NamespaceId stays
        /// 0 until they are assigned.
        /// </summary>
        public MpfProcedure (string procedureName, string invokeXml, string description, string inputSchema, string outputSchema)
        {
            this.procedureName = procedureName;
            this.invokeXml = invokeXml;
            this.description = description;
            this.inputSchema = inputSchema;
            this.outputSchema = outputSchema;
        }

        /// <summary>
        /// Name of the provisioning procedure as it is registered in the Configuration Database
        /// </summary>
        [ReadOnly(true)]
        [Description("Name of the provisioning procedure as it is registered in the Configuration Database")]
        [Category("General")]
        [DisplayName("Procedure Name")]
        public string ProcedureName
        {
            get { return procedureName; }
        }

        /// <summary>
        /// The xml for the procedure
        /// </summary>
        [Category("General")]
        [ReadOnly(true)]
        [Description("The xml for the procedure")]
        [DisplayName("Invoke Xml")]
        public string InvokeXml
        {
            get { return invokeXml; }
            // The ReadOnly attribute only stops editing in a property grid; code can still replace
            // the value through this setter.
            set { invokeXml = value; }
        }

        /// <summary>
        /// The description of the *procedure*
        /// </summary>
        [DisplayName("Description")]
        [ReadOnly(true)]
        [Description("The description for the procedure")]
        [Category("General")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        
        /// <summary>
        /// Contains the input schema for the procedure
        /// </summary>
        [Description("The input schema for this procedure")]
        [DisplayName("Input Schema")]
        [ReadOnly(true)]
        [Category("Schemas")]
        public string InputSchema
        {
            // Expects a wrapper document whose root is named Schema and holds an xs:schema child,
            // and returns only that child's XML, so "<Schema><xs:schema
            // ...>...</xs:schema></Schema>" yields the inner xs:schema element. Any other input,
            // whether null, text that is not XML, or a document without that child, throws and
            // falls into the catch, which returns the stored string unchanged.
            get 
            {
                try
                {
                    XmlDocument xsInputSchema = new XmlDocument();
                    // A null resolver keeps LoadXml from fetching external DTDs or entities.
                    xsInputSchema.XmlResolver = null;
                    XmlNamespaceManager xNsXSD = new XmlNamespaceManager(xsInputSchema.NameTable);
                    // Binds the "xs" prefix to the XSD namespace URI, so the query matches on that
                    // URI whatever prefix the document itself uses.
                    xNsXSD.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
                    xsInputSchema.LoadXml(inputSchema);
                    return xsInputSchema.SelectSingleNode("Schema/xs:schema", xNsXSD).OuterXml;
                }
                catch (Exception)
                {
                    return inputSchema;
                }
            }
            // Stores the raw text; the extraction happens again on every read.
            set { inputSchema = value; }
        }
        
        /// <summary>
        /// The output schema for the procedure
        /// </summary>
        [Category("Schemas")]
        [Description("The output schema for this procedure")]
        [ReadOnly(true)]
        [DisplayName("Output Schema")]
        public string OutputSchema
        {
            // Follows the same extraction and fallback rules as InputSchema, applied to the output
            // schema string.
            get
            {
                try
                {
                    XmlDocument xsOutputSchema = new XmlDocument();
                    xsOutputSchema.XmlResolver = null;
                    XmlNamespaceManager xNsXSD = new XmlNamespaceManager(xsOutputSchema.NameTable);
                    xNsXSD.AddNamespace("xs", "http://www.w3.org/2001/XMLSchema");
                    xsOutputSchema.LoadXml(outputSchema);
                    return xsOutputSchema.SelectSingleNode("Schema/xs:schema", xNsXSD).OuterXml;
                }
                catch (Exception)
                {
                    return outputSchema;
                }
            }
            set { outputSchema = value; }
        }
        
        /// <summary>
        /// Returns true if the input schema is an XSD schema
        /// </summary>
        [Description("Indicates that a valid XSD-based input schema has been specified for this procedure")]
        [DisplayName("Has XSD Input Schema")]
        [ReadOnly(true)]
        [Category("Schemas")]
        public bool HasInputSchema
        {
            // Classifies the stored text by substring search, without parsing it. The result is
            // true when the text is non-empty, mentions xs:schema or the XSD namespace attribute,
            // and does not contain both the XDR namespace and ElementType. For example, text
            // containing xs:schema and ElementType but no XDR namespace gives true, while adding
            // the XDR namespace gives false.
            get
            {
                if (null != inputSchema && inputSchema.Length > 0)
                {
                    if (inputSchema.Contains("xs:schema") || inputSchema.Contains("=\"http://www.w3.org/2001/XMLSchema\""))
                    {
                        // Because the two tests are joined with ||, this inner check fails only
                        // when both XDR markers are present.
                        if (!inputSchema.Contains("=\"urn:schemas-microsoft-com:xml-data\"") 
                            || !inputSchema.Contains("ElementType"))
                        {
							return true;
                        }
                    }
                        
					return false;
				}
				else
				{
					return false;
				}
            }
            
        }			

        
        /// <summary>
        /// Returns true if the output schema is an XSD schema
        /// </summary>
        [DisplayName("Has XSD Output Schema")]
        [ReadOnly(true)]
        [Description("Indicates that a valid XSD-based output schema has been specified for this procedure")]
        [Category("Schemas")]
        public bool HasOutputSchema
        {
            // Applies the same substring rules as HasInputSchema to the output schema string.
            get
            {
                if (null != outputSchema && outputSchema.Length > 0)
                {
                    if (outputSchema.Contains("xs:schema") || outputSchema.Contains("=\"http://www.w3.org/2001/XMLSchema\""))
                    {
                        if (!outputSchema.Contains("=\"urn:schemas-microsoft-com:xml-data\"")
                            || !outputSchema.Contains("ElementType"))
                        {
                            return true;
                        }
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true if the procedure has InvokeXml defined
        /// </summary>
        [Description("Indicates that the procedure has a defintion for InvokeXml. Procedures without this definition are generally provider procedures.")]
        [DisplayName("Has Invoke Xml")]
        [Category("General")]
        [ReadOnly(true)]
        public bool HasInvokeXml
        {
            get
            {
                // A null string and an empty string both count as having no invoke XML.
                if (null != invokeXml && invokeXml.Length > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The namespace in which this procedure resides. This value
        /// is populated by the GetProcedureList command of the Provisioning
        /// Framework API which returns a list of procedures and their 
        /// respective namespaces.
        /// </summary>
        [Browsable(false)]
        public string NamespaceName
        {
            get { return namespaceName; }
            set { namespaceName = value; }
        }
        
        /// <summary>
        /// The namespaceId of this procedure
        /// </summary>
        [Browsable(false)]
        public int NamespaceId
        {
            get { return namespaceId; }
            set { namespaceId = value; }
        }

        /// <summary>
        /// Hidden from the grid; returns "namespace::procedure", for example "Ns::Proc", and a
        /// namespace that was never set formats as empty, giving "::Proc".
        /// </summary>
        [Browsable(false)]
        protected override string ComponentName
        {
            get { return String.Format("{0}::{1}", namespaceName, procedureName); }
        }

        /// <summary>
        /// Being private, this constructor keeps other classes from creating an instance that skips
        /// the public constructor's fields.
        /// </summary>
        private MpfProcedure() 
        { 
            // Cannot call
        }
    }
}
