using System;
using System.Linq;
using System.Reflection;
using Microsoft.FSharp.Core;

namespace Da.UtilFsCandidates
{
    public static partial class SimpleUnionCaseReflection
    {
        /// <summary>
        /// The cases of a union whose cases carry no fields, in declaration order: the values of
        /// its static properties marked as union cases.
        /// </summary>
        public static T[] AllCases<T>()
        {
            return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => (prop: p, map: p.GetCustomAttribute<CompilationMappingAttribute>() ?? p.GetMethod.GetCustomAttribute<CompilationMappingAttribute>()))
                .Where(c => c.map != null && (c.map.SourceConstructFlags & SourceConstructFlags.KindMask) == SourceConstructFlags.UnionCase)
                .OrderBy(c => c.map.SequenceNumber)
                .Select(c => (T)c.prop.GetValue(null))
                .ToArray();
        }
    }
}
