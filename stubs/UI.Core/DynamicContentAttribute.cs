// Stand-in for UI.Core's view mapping: names the view that shows a view model.
using System;

namespace UI.Core
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DynamicContentAttribute : Attribute
    {
        public DynamicContentAttribute(Type viewType)
        {
            ViewType = viewType;
        }

        public Type ViewType { get; }
    }
}
