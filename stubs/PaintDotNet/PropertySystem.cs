// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: an effect's properties, their collection and the rules that grey them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PaintDotNet.PropertySystem
{
    public abstract class Property
    {
        private object value;
        private bool readOnly;

        protected Property(object name, object defaultValue, bool readOnly)
        {
            Name = name;
            DefaultValue = defaultValue;
            value = defaultValue;
            this.readOnly = readOnly;
        }

        public object Name { get; }
        public object DefaultValue { get; }
        public abstract Type ValueType { get; }

        public event EventHandler ValueChanged;
        public event EventHandler ReadOnlyChanged;

        /// <summary>Code may set it while ReadOnly; a value that does not fit is refused.</summary>
        public object Value
        {
            get => value;
            set
            {
                Validate(value);
                if (Equals(this.value, value)) return;
                this.value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Greys the property's control in the dialog.</summary>
        public bool ReadOnly
        {
            get => readOnly;
            set
            {
                if (readOnly == value) return;
                readOnly = value;
                ReadOnlyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void Validate(object newValue)
        {
            if (!ValueType.IsInstanceOfType(newValue))
            {
                throw new ArgumentException($"{Name} takes a {ValueType.Name}, not {newValue ?? "null"}", nameof(newValue));
            }
        }

        public override string ToString() => $"{Name} = {Value}";
    }

    public abstract class Property<T> : Property
    {
        protected Property(object name, T defaultValue, bool readOnly) : base(name, defaultValue, readOnly) { }

        public new T Value
        {
            get => (T)base.Value;
            set => base.Value = value;
        }

        public new T DefaultValue => (T)base.DefaultValue;
        public override Type ValueType => typeof(T);
    }

    public sealed class BooleanProperty : Property<bool>
    {
        public BooleanProperty(object name, bool defaultValue) : this(name, defaultValue, false) { }
        public BooleanProperty(object name, bool defaultValue, bool readOnly) : base(name, defaultValue, readOnly) { }
    }

    public sealed class StringProperty : Property<string>
    {
        public int MaxLength { get; }

        public StringProperty(object name, string defaultValue, int maxLength) : base(name, defaultValue, false)
        {
            MaxLength = maxLength;
        }

        protected override void Validate(object newValue)
        {
            base.Validate(newValue);
            if (((string)newValue).Length > MaxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(newValue), $"{Name} holds at most {MaxLength} characters");
            }
        }
    }

    /// <summary>A number within MinValue..MaxValue; a value outside is refused.</summary>
    public abstract class ScalarProperty<T> : Property<T> where T : IComparable<T>
    {
        public T MinValue { get; }
        public T MaxValue { get; }

        protected ScalarProperty(object name, T defaultValue, T minValue, T maxValue, bool readOnly)
            : base(name, defaultValue, readOnly)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            Validate(defaultValue);
        }

        protected override void Validate(object newValue)
        {
            base.Validate(newValue);
            T v = (T)newValue;
            if (v.CompareTo(MinValue) < 0 || v.CompareTo(MaxValue) > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(newValue), v, $"{Name} takes {MinValue} to {MaxValue}");
            }
        }
    }

    public sealed class Int32Property : ScalarProperty<int>
    {
        public Int32Property(object name, int defaultValue, int minValue, int maxValue)
            : this(name, defaultValue, minValue, maxValue, false) { }
        public Int32Property(object name, int defaultValue, int minValue, int maxValue, bool readOnly)
            : base(name, defaultValue, minValue, maxValue, readOnly) { }
    }

    public sealed class DoubleProperty : ScalarProperty<double>
    {
        public DoubleProperty(object name, double defaultValue, double minValue, double maxValue)
            : this(name, defaultValue, minValue, maxValue, false) { }
        public DoubleProperty(object name, double defaultValue, double minValue, double maxValue, bool readOnly)
            : base(name, defaultValue, minValue, maxValue, readOnly) { }
    }

    /// <summary>One of a fixed list of choices; any other value is refused.</summary>
    public sealed class StaticListChoiceProperty : Property<object>
    {
        public object[] ValueChoices { get; }

        public StaticListChoiceProperty(object name, object[] choices, int defaultChoiceIndex, bool readOnly)
            : base(name, choices[defaultChoiceIndex], readOnly)
        {
            ValueChoices = choices;
        }

        public static StaticListChoiceProperty CreateForEnum<TEnum>(object name, TEnum defaultValue, bool readOnly)
            where TEnum : struct
        {
            object[] choices = Enum.GetValues(typeof(TEnum)).Cast<object>().ToArray();
            return new StaticListChoiceProperty(name, choices, Array.IndexOf(choices, defaultValue), readOnly);
        }

        protected override void Validate(object newValue)
        {
            if (Array.IndexOf(ValueChoices, newValue) < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(newValue), newValue, $"{newValue} is not a choice of {Name}");
            }
        }
    }

    /// <summary>The state of a tab container: the selected tab's index.</summary>
    public sealed class TabContainerStateProperty : Property<int>
    {
        public TabContainerStateProperty(object name) : base(name, 0, false) { }
    }

    /// <summary>A rule over a collection, applied again whenever a property that it reads changes.</summary>
    public abstract class PropertyCollectionRule
    {
        protected internal abstract IEnumerable<object> SourceNames { get; }
        protected internal abstract void Apply(PropertyCollection props);
    }

    /// <summary>The target is read-only while the source is true (inverse: while it is false).</summary>
    public sealed class ReadOnlyBoundToBooleanRule : PropertyCollectionRule
    {
        private readonly object target, source;
        private readonly bool inverse;

        public ReadOnlyBoundToBooleanRule(object target, object source, bool inverse)
        {
            this.target = target;
            this.source = source;
            this.inverse = inverse;
        }

        protected internal override IEnumerable<object> SourceNames => new[] { source };

        protected internal override void Apply(PropertyCollection props) =>
            props[target].ReadOnly = ((BooleanProperty)props[source]).Value != inverse;
    }

    /// <summary>The target is read-only while the source holds the value (inverse: while it does not).</summary>
    public sealed class ReadOnlyBoundToValueRule<TValue, TProperty> : PropertyCollectionRule where TProperty : Property
    {
        private readonly object target, source;
        private readonly TValue valueForReadOnly;
        private readonly bool inverse;

        public ReadOnlyBoundToValueRule(object target, object source, TValue valueForReadOnly, bool inverse)
        {
            this.target = target;
            this.source = source;
            this.valueForReadOnly = valueForReadOnly;
            this.inverse = inverse;
        }

        protected internal override IEnumerable<object> SourceNames => new[] { source };

        protected internal override void Apply(PropertyCollection props) =>
            props[target].ReadOnly = Equals(((TProperty)props[source]).Value, valueForReadOnly) != inverse;
    }

    /// <summary>The target is read-only while any listed property holds its listed value (inverse: while none does).</summary>
    public sealed class ReadOnlyBoundToNameValuesRule : PropertyCollectionRule
    {
        private readonly object target;
        private readonly bool inverse;
        private readonly TupleStruct<object, object>[] nameValuePairs;

        public ReadOnlyBoundToNameValuesRule(object target, bool inverse, params TupleStruct<object, object>[] nameValuePairs)
        {
            this.target = target;
            this.inverse = inverse;
            this.nameValuePairs = nameValuePairs;
        }

        protected internal override IEnumerable<object> SourceNames => nameValuePairs.Select(pair => pair.First).Distinct();

        protected internal override void Apply(PropertyCollection props) =>
            props[target].ReadOnly = nameValuePairs.Any(pair => Equals(props[pair.First].Value, pair.Second)) != inverse;
    }

    public sealed class PropertyCollection : IEnumerable<Property>
    {
        private readonly List<Property> properties;

        public PropertyCollection(IEnumerable<Property> properties, IEnumerable<PropertyCollectionRule> rules)
        {
            this.properties = properties.ToList();
            foreach (PropertyCollectionRule rule in rules)
            {
                rule.Apply(this);
                foreach (object source in rule.SourceNames)
                {
                    this[source].ValueChanged += (sender, e) => rule.Apply(this);
                }
            }
        }

        public Property this[object name] =>
            properties.FirstOrDefault(p => Equals(p.Name, name))
            ?? throw new KeyNotFoundException($"no property named {name}");

        public IEnumerator<Property> GetEnumerator() => properties.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
