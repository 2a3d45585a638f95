/*
 * XAML markup extension that lets markup supply a generic type built from two Type values, for
 * example List<> with string gives List<string>.
 */
using System;
using System.Windows.Markup;

namespace NORBETRA.Configurator.Utils
{
    public class GenericType : MarkupExtension
    {
        public Type BaseType { get; set; }

        public Type InnerType { get; set; }

        public GenericType() { }

        public GenericType(Type baseType, Type innerType)
        {
            BaseType = baseType;
            InnerType = innerType;
        }

        /// <summary>
        /// BaseType must be an open generic definition with a single type parameter, or
        /// MakeGenericType throws.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return BaseType.MakeGenericType(InnerType);
        }
    }
}
