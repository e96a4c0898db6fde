// Stand-in for the Nolics ORMapper library (which can't be had here): the code generator's
// property phases. The generator tool is a host that is not rebuilt; it hands each phase, with the
// CodeDom property being generated, to the property's generator, which adds its statements.
using System;
using System.CodeDom;

namespace Nolics.ORMapper.Base.Generator
{
    /// <summary>Receives the findings of a generator.</summary>
    public interface IGenerateReport
    {
    }

    /// <summary>A step of generating one property.</summary>
    public abstract class GeneratorPhase
    {
        protected GeneratorPhase(CodeMemberProperty codeProperty)
        {
            CodeProperty = codeProperty;
        }

        public CodeMemberProperty CodeProperty { get; private set; }
    }

    /// <summary>The getter's statements, before the value is returned.</summary>
    public class BeforeReturnValue : GeneratorPhase
    {
        public BeforeReturnValue(CodeMemberProperty codeProperty)
            : base(codeProperty)
        {
        }
    }

    /// <summary>The setter's statements, before the value is stored.</summary>
    public class BeforeSetValue : GeneratorPhase
    {
        public BeforeSetValue(CodeMemberProperty codeProperty)
            : base(codeProperty)
        {
        }
    }

    /// <summary>Adds the code of one kind of property; the plain generator adds nothing of its own.</summary>
    public abstract class PropertyGenerator
    {
        public virtual void InitializePhase(GeneratorPhase phase, IGenerateReport report)
        {
        }
    }

    /// <summary>The generator of a property bound to a value attribute.</summary>
    public class PropertyGen : PropertyGenerator
    {
        private readonly FieldValueAttribute attribute;

        public PropertyGen(FieldValueAttribute attribute, Type propertyType)
        {
            this.attribute = attribute;
        }

        /// <summary>The name of a generated member of the property, such as "_fld__Title" for "_fld".</summary>
        protected string MakeName(string prefix)
        {
            return prefix + "__" + attribute.Name;
        }
    }

    /// <summary>The generator of a property of a value type, or of a type handled like one.</summary>
    public class PropertyGenVT : PropertyGen
    {
        public PropertyGenVT(FieldValueAttribute attribute, Type propertyType, bool nullable)
            : base(attribute, propertyType)
        {
        }
    }
}
