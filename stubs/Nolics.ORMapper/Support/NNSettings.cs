// Stand-in for the Nolics ORMapper library (which can't be had here): loading a type by its name
// with an optional assembly hint.
using System;
using System.Reflection;

namespace Nolics.ORMapper.Support
{
    public static class NNSettings
    {
        /// <summary>
        /// The type from the hinted assembly when one is named, else from the loaded assemblies; null
        /// when it can't be found and throwOnError is false.
        /// </summary>
        public static Type LoadHintedType(string assemblyName, string typeName, bool throwOnError)
        {
            try
            {
                if (!string.IsNullOrEmpty(assemblyName))
                    return Assembly.Load(assemblyName).GetType(typeName, true);
                Type type = Type.GetType(typeName, false);
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = type ?? assembly.GetType(typeName, false);
                }
                if (type == null)
                    throw new TypeLoadException(typeName + " was not found.");
                return type;
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }
    }
}
