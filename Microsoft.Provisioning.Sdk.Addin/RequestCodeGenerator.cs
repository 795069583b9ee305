/*
 * Turns an XML schema into live objects. Each top-level element is imported into a CodeDOM
 * namespace as generated classes, three passes then decorate those classes with
 * System.ComponentModel attributes, and the namespace is compiled to an in-memory C# assembly.
 * Every exported type of that assembly is instantiated and returned, paired with its type name, in
 * an ObjectCollection. The passes must run after all exports and before compilation, since they
 * edit the CodeDOM tree that the compiler reads.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Reflection;


namespace Microsoft.Provisioning.Sdk.Addin
{
    public class RequestCodeGenerator
    {
        /// <summary>
        /// Builds a one-entry collection holding a type named className that derives from
        /// List&lt;classType&gt;; for example ("Items", "Item") declares class Items :
        /// List&lt;Item&gt;.
        /// </summary>
        private static CodeTypeDeclarationCollection CollectionBuilder(string className, string classType)
        {
            //Class Builder
            CodeTypeDeclaration codeTypeDeclaration = new CodeTypeDeclaration();
            codeTypeDeclaration.Name = className;
            codeTypeDeclaration.BaseTypes.Add(new CodeTypeReference("System.Collections.Generic.List", new CodeTypeReference[]{ new CodeTypeReference(classType) }));

            CodeTypeDeclarationCollection typeCollection = new CodeTypeDeclarationCollection();
            typeCollection.Add(codeTypeDeclaration);

            return typeCollection;
        }

        private static void AddExpandableObjectConverter(CodeNamespace codeNamespace)
        {
            // Enums are skipped by the IsClass test; each class gets
            // TypeConverter(typeof(ExpandableObjectConverter)) so its nested objects can be
            // expanded in a property grid.
            foreach (CodeTypeDeclaration declaration in codeNamespace.Types)
            {
                if (declaration.IsClass)
                {
                    CodeAttributeDeclaration converter = new CodeAttributeDeclaration("System.ComponentModel.TypeConverter");
                    converter.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression("System.ComponentModel.ExpandableObjectConverter")));
                    declaration.CustomAttributes.Add(converter);
                }
            }
        }

        private static void RenameXmlAttributes(CodeNamespace codeNamespace)
        {
            //Append @ to attribute name    
            foreach (CodeTypeDeclaration declaration in codeNamespace.Types)
            {
                // Only properties are touched; one marked with an XmlAttributeAttribute gets a
                // DisplayName of its own name with a leading @, so a property id is shown as @id
                // and can be told apart from element-backed properties.
                foreach (CodeTypeMember member in declaration.Members)
                {
                    if (!(member is CodeMemberField) && member is CodeMemberProperty)
                    {
                        CodeMemberProperty property = member as CodeMemberProperty;
                        foreach (CodeAttributeDeclaration attribute in property.CustomAttributes)
                        {
                            if (attribute.Name.Contains("XmlAttributeAttribute"))
                            {
                                CodeAttributeDeclaration displayName = new CodeAttributeDeclaration("System.ComponentModel.DisplayName");
                                displayName.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression("@" + property.Name)));
                                property.CustomAttributes.Add(displayName);
                                // Stopping at the first match adds at most one DisplayName, and
                                // avoids enumerating the attribute collection after adding to it,
                                // which would throw.
                                break;
                            }
                        }
                    }
                }
            }
        }

        private static void HideIgnoredAttributes(CodeNamespace codeNamespace)
        {
            //Mark ignored properties as not browsable
            foreach (CodeTypeDeclaration declaration in codeNamespace.Types)
            {
                // A property marked XmlIgnoreAttribute gets Browsable(false), so it is hidden from
                // a property grid while still being compiled into the type.
                foreach (CodeTypeMember member in declaration.Members)
                {
                    if (!(member is CodeMemberField) && member is CodeMemberProperty)
                    {
                        CodeMemberProperty property = member as CodeMemberProperty;
                        foreach (CodeAttributeDeclaration attribute in property.CustomAttributes)
                        {
                            if (attribute.Name.Contains("XmlIgnoreAttribute"))
                            {
                                CodeAttributeDeclaration displayName = new CodeAttributeDeclaration("System.ComponentModel.Browsable");
                                displayName.Arguments.Add(new CodeAttributeArgument(new CodePrimitiveExpression(false)));
                                property.CustomAttributes.Add(displayName);
                                // Same reason as above: one attribute per property, and no further
                                // enumeration of a collection that was just changed.
                                break;
                            }
                        }
                    }
                }
            }

        }

        public static ObjectCollection GenerateClasses(XmlSchema schema)
        {
            // Create a code generation namespace
            CodeNamespace codeNamespace =
                new CodeNamespace("MpfSdk.Requests.Test");

            // Create XmlSchemas (a schema collection)and
            // add the schema that was passed to the method
            XmlSchemas xmlSchemas = new XmlSchemas();
            xmlSchemas.Add(schema);

            // Initialize an XmlSchemaImporter to create
            // the code for the elements and imported types
            XmlSchemaImporter schemaImporter =
                new XmlSchemaImporter(xmlSchemas);

            // Initialize an XmlCodeExporter that is referenced to 
            // the CodeNamespace we wish to use the .NET classes generated in.
            // This CodeNamespace is wrapped in a CodeCompileUnit.
            XmlCodeExporter codeExporter =
                new XmlCodeExporter(codeNamespace, new CodeCompileUnit(), CodeGenerationOptions.GenerateProperties);

            // Import the top-level elements of the schema
            foreach (XmlSchemaElement element in schema.Elements.Values)
            {
                // Each element's type mapping is exported into codeNamespace; the first element
                // that fails stops the whole import and is rethrown as a plain Exception with the
                // original as its inner exception.
                try
                {
                    XmlTypeMapping xmlTypeMapping =
                      schemaImporter.ImportTypeMapping(
                          element.QualifiedName);

                    // Use exporter to generate the code for the type.
                    codeExporter.ExportTypeMapping(xmlTypeMapping);

                }
                catch (Exception e)
                {
                    
                    throw new Exception("Error loading schema: ", e);
                }
            }

            // Add custom typeconverter
            AddExpandableObjectConverter(codeNamespace);

            // Rename xml attributes to make them unique.
            RenameXmlAttributes(codeNamespace);
            
            // Hide ignored attributes
            HideIgnoredAttributes(codeNamespace);

            // Append code namespace to the CodeCompileUnit,
            // so we can compile it
            CodeCompileUnit codeCompileUnit =
                new CodeCompileUnit();
            codeCompileUnit.Namespaces.Add(codeNamespace);

            // Create a CodeDomProvider to compile the generated code
            CodeDomProvider codeDomProvider =
                CodeDomProvider.CreateProvider("CSharp");

            CompilerParameters compilerParameters = new CompilerParameters();
            // System.dll supplies the System.ComponentModel attributes added above and
            // System.Xml.dll the serialization attributes emitted by the exporter; the C# compiler
            // resolves names such as DisplayName to DisplayNameAttribute.
            compilerParameters.ReferencedAssemblies.Add("System.dll");
            compilerParameters.ReferencedAssemblies.Add("System.Xml.dll");

            //don't generate exe
            compilerParameters.GenerateExecutable = false;
            //generate it in memory!
            compilerParameters.GenerateInMemory = true;

            // The assembly exists only in memory; its exported types are the generated classes and
            // enums from codeNamespace.
            CompilerResults compilerResults = codeDomProvider.CompileAssemblyFromDom(compilerParameters, new CodeCompileUnit[] { codeCompileUnit });
            System.Reflection.Assembly assembly = compilerResults.CompiledAssembly;
            System.Type[] types = assembly.GetExportedTypes();

            ObjectCollection objects = new ObjectCollection();
            objects.Clear();

            // Activator.CreateInstance needs a public parameterless constructor on each type,
            // while an enum yields its zero value; each instance is stored under the type's short
            // name, without its namespace.
            foreach (System.Type type in types)
            {
                object o = System.Activator.CreateInstance(type);
                objects.Add(new ObjectItem(type.Name, o));
            }

            return objects;
        }

    }

    
}
