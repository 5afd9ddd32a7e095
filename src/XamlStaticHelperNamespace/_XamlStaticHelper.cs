using System;
using System.Collections.Generic;
using System.Reflection;

// Helper class to produce a XamlSchemaContext containing the right
// set of referenced assemblies.
namespace XamlStaticHelperNamespace
{
    internal class _XamlStaticHelper
    {
        // XamlSchemaContext is relatively expensive to create, and reusable, so we share one per appdomain
        private static WeakReference schemaContextField;
        internal static System.Xaml.XamlSchemaContext SchemaContext
        {
            get
            {
                System.Xaml.XamlSchemaContext schemaContext = null;
                if (schemaContextField != null)
                {
                    schemaContext = (System.Xaml.XamlSchemaContext)schemaContextField.Target;
                    if (schemaContext != null)
                    {
                        return schemaContext;
                    }
                }

                // With an empty list the context falls back to the default one, which resolves
                // types from assemblies in the appdomain.
                if (AssemblyList.Count > 0)
                {
                    schemaContext = new System.Xaml.XamlSchemaContext(AssemblyList);
                }
                else
                {
                    schemaContext = new System.Xaml.XamlSchemaContext();
                }

                // Held weakly so the garbage collector may reclaim the context; the next access
                // then builds a fresh one.
                schemaContextField = new WeakReference(schemaContext);
                return schemaContext;
            }
        }

        // We build the list of assemblies on first access, and then share it for future accesses
        private static IList<Assembly> assemblyListField;
        internal static IList<Assembly> AssemblyList
        {
            get
            {
                // Not locked, so two threads on first access may each build a list; the last
                // assignment wins, and both lists hold the same assemblies.
                if (assemblyListField == null)
                {
                    assemblyListField = LoadAssemblies();
                }
                return assemblyListField;
            }
        }

        // Add all assemblies.
        private static IList<Assembly> LoadAssemblies()
        {
            IList<Assembly> assemblyList = new List<Assembly>();


            assemblyList.Add(Load("ChinookEntityLibrary, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"));
            assemblyList.Add(Load("Microsoft.CSharp, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
            assemblyList.Add(Load("mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblyList.Add(Load("System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Data.Entity, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.ServiceModel.Activities, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35"));
            assemblyList.Add(Load("System.ServiceModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Xaml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Xml, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            assemblyList.Add(Load("System.Xml.Linq, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));
            // We add the current assembly because we're in the XAML compiler, so the current assembly is a temporary one.
            assemblyList.Add(Assembly.GetExecutingAssembly());

            return assemblyList;
        }

        // Loads an assembly based on an AssemblyName string
        private static Assembly Load(string assemblyNameVal)
        {
            AssemblyName assemblyName = new AssemblyName(assemblyNameVal);
            // Taken before the first load so the fallback keeps the same token.
            byte[] pkt = assemblyName.GetPublicKeyToken();
            Assembly assembly = null;

            try
            {
                assembly = Assembly.Load(assemblyName.FullName);
            }
            catch (Exception)
            {
                // Load just by name if the specific version we refer to doesn't exist.
                AssemblyName newAssemblyName = new AssemblyName(assemblyName.Name);
                // A null token means the name gave none; setting it would change the identity
                // being looked up.
                if (pkt != null)
                {
                    newAssemblyName.SetPublicKeyToken(pkt);
                }

                // If this load also fails, the exception propagates, and building the list, and so
                // the schema context, fails with it.
                assembly = Assembly.Load(newAssemblyName);
            }
            return assembly;
        }
    }
}
