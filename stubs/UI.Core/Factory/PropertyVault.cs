// Stand-in for UI.Core's property store: every generated parameter by id, its changes against the device, and the configuration's rules.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Configuration.Generator.Shared.XmlModels;
using Jalterex.Functional;
using UI.Core.Factory.DynamicProperties;

namespace UI.Core.Factory
{
    public class PropertyVault
    {
        private readonly Dictionary<int, DynamicPropertyBase> _properties = new Dictionary<int, DynamicPropertyBase>();
        private readonly List<Rule> _rules = new List<Rule>();

        public static PropertyVault Default { get; } = new PropertyVault();

        public IReadOnlyDictionary<int, DynamicPropertyBase> Properties => _properties;

        /// <summary>The property of the control's parameter; controls of one parameter share it.</summary>
        public DynamicPropertyBase GenerateProperty(UiControl uiControl) => GenerateProperty(uiControl.ParameterId, uiControl.ParameterType, uiControl.Default);

        public DynamicPropertyBase GenerateProperty(int parameterId, string parameterType, string defaultValue)
        {
            if (_properties.TryGetValue(parameterId, out DynamicPropertyBase property))
                return property;
            string text = defaultValue ?? string.Empty;
            switch ((parameterType ?? "Int32").ToLowerInvariant())
            {
                case "byte": property = new ByteDynamicProperty(parameterId, DynamicProperty<byte>.Convert(text)); break;
                case "uint16": property = new UInt16DynamicProperty(parameterId, DynamicProperty<ushort>.Convert(text)); break;
                case "uint32": property = new UInt32DynamicProperty(parameterId, DynamicProperty<uint>.Convert(text)); break;
                case "double": property = new DoubleDynamicProperty(parameterId, DynamicProperty<double>.Convert(text)); break;
                case "string": property = new StringDynamicProperty(parameterId, text); break;
                default: property = new Int32DynamicProperty(parameterId, DynamicProperty<int>.Convert(text)); break;
            }
            property.PropertyChanged += OnPropertyChanged;
            _properties.Add(parameterId, property);
            return property;
        }

        public void UpdateProperty(int parameterId, object value)
        {
            if (_properties.TryGetValue(parameterId, out DynamicPropertyBase property))
                property.SetValue(value);
        }

        /// <summary>
        /// The listed parameters take these values. A parameter already showing the value is taken
        /// as stored on the device (so updating with the stored changes clears them); any other
        /// becomes a change to store.
        /// </summary>
        public void UpdateVault(Dictionary<int, object> values)
        {
            foreach (KeyValuePair<int, object> entry in values)
            {
                if (!_properties.TryGetValue(entry.Key, out DynamicPropertyBase property)) continue;
                if (Equals(property.GetValue(), Convert(property, entry.Value)))
                    property.Commit();
                else
                    property.SetValue(entry.Value);
            }
        }

        /// <summary>Values read from the device: set and committed.</summary>
        public void UpdatePropertyVaultWithNewValues(Dictionary<int, object> values)
        {
            foreach (KeyValuePair<int, object> entry in values)
            {
                if (!_properties.TryGetValue(entry.Key, out DynamicPropertyBase property)) continue;
                property.SetValue(entry.Value);
                property.Commit();
            }
        }

        /// <summary>Parameters whose value differs from the one last committed, id to value.</summary>
        public Result<Dictionary<int, object>> ResolveChanges()
            => Result.Ok(_properties.Values.Where(p => p.IsChanged).ToDictionary(p => p.ParameterId, p => p.GetValue()));

        /// <summary>Takes the values of a configuration file (its ConfigurationPortationItems, each an Id and a Value) as changes.</summary>
        public Result SetProperties(object configurationPortation)
        {
            try
            {
                foreach (dynamic item in ((dynamic)configurationPortation).ConfigurationPortationItems)
                    UpdateProperty((int)item.Id, (object)item.Value);
                return Result.Ok();
            }
            catch (Exception exception)
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>Each rule sets its target parameter whenever its parameter takes the rule's value.</summary>
        public void AssignRules(IEnumerable<Rule> rules)
        {
            _rules.AddRange(rules ?? Enumerable.Empty<Rule>());
        }

        /// <summary>The current values become the ones on the device: no changes are left.</summary>
        public void CommitAll()
        {
            foreach (DynamicPropertyBase property in _properties.Values)
                property.Commit();
        }

        public void Clear()
        {
            foreach (DynamicPropertyBase property in _properties.Values)
                property.PropertyChanged -= OnPropertyChanged;
            _properties.Clear();
        }

        public void ClearDependenciesList()
        {
            _rules.Clear();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var property = (DynamicPropertyBase)sender;
            foreach (Rule rule in _rules.Where(r => r.ParameterId == property.ParameterId).ToList())
            {
                if (Equals(property.GetValue(), Convert(property, rule.Value)))
                    UpdateProperty(rule.TargetParameterId, rule.TargetValue);
            }
        }

        private static object Convert(DynamicPropertyBase property, object value)
        {
            object current = property.GetValue();
            return current == null || value == null ? value : System.Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
        }
    }
}
