/*
 * Makes a string property keep one text for each culture in a single stored field. During code
 * generation, the nested generator adds a statement to the property getter and one to the setter,
 * both through NolicsHelper. The getter returns NolicsHelper.ExtractFromLocalizedString of the
 * backing field. The setter passes the field and the new value to
 * NolicsHelper.AddToLocalizedString and stores the result in the same field. As a result, setting
 * a value only replaces the entry for the current culture.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using System.CodeDom;

namespace Telerik.DataAccess.CustomTypes
{
    /// <summary>
    /// The localized property attribute class
    /// </summary>
    public class LocalizedPropertyValueAttribute : StringValueAttribute
    {
        /// <summary>
        /// Gets the property generator.
        /// </summary>
        /// <returns>new <see cref="LocalizedPropertyValueGenerator"/> property generator</returns>
        public override PropertyGenerator PropertyGenerator()
        {
            // Each call creates a new generator bound to this attribute instance.
            return new LocalizedPropertyValueGenerator(this);
        }

        #region Nested type: LocalizedPropertyValueGenerator

        /// <summary>
        /// The localized property value AttributeExtension
        /// </summary>
        protected class LocalizedPropertyValueGenerator : PropertyGenVT
        {
            private LocalizedPropertyValueAttribute _attribute;

            /// <summary>
            /// Constructs the localized property value AttributeExtension object
            /// </summary>
            public LocalizedPropertyValueGenerator(LocalizedPropertyValueAttribute attribute)
                : base(attribute, typeof(String), true)
            {
                this._attribute = attribute;
            }

            /// <summary>
            /// The phase object is tested against both phase types, and the base handling runs
            /// after the code is added. The getter's return statement is therefore added before any
            /// statements the base class contributes.
            /// </summary>
            public override void InitializePhase(GeneratorPhase phase, IGenerateReport report)
            {
                BeforeReturnValue beforeReturnValue = phase as BeforeReturnValue;
                if (beforeReturnValue != null)
                {
                    this.GetValue(beforeReturnValue);
                }
                BeforeSetValue beforeSetValue = phase as BeforeSetValue;
                if (beforeSetValue != null)
                {
                    this.SetValue(beforeSetValue);
                }
                base.InitializePhase(phase, report);
            }

            private void SetValue(BeforeSetValue beforeSetValue)
            {
                // Produces the generated setter "field = NolicsHelper.AddToLocalizedString(field,
                // value)". Passing the old field value keeps the other cultures' entries and
                // replaces or appends only the current one.
                beforeSetValue.CodeProperty.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), this.MakeName("_fld")), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(NolicsHelper)), "AddToLocalizedString"), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), this.MakeName("_fld")), new CodePropertySetValueReferenceExpression())));
            }

            private void GetValue(BeforeReturnValue beforeReturnValue)
            {
                // Produces the generated getter "return
                // NolicsHelper.ExtractFromLocalizedString(field)", which picks the current
                // culture's text from the stored field.
                beforeReturnValue.CodeProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(NolicsHelper)), "ExtractFromLocalizedString"), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), this.MakeName("_fld")))));
            }
        }

        #endregion
    }
}
