// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: the description of the configuration dialog that an effect builds from its properties.
using System;
using System.Collections.Generic;
using System.Linq;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.IndirectUI
{
    public enum ControlInfoPropertyNames
    {
        DisplayName,
        Description,
        Multiline,
        DecimalPlaces,
        ShowHeaderLine,
        StaticText,
        SliderLargeChange,
        SliderSmallChange,
        UpDownIncrement,
        SliderControlStyle,
        RangeWrapsAround,
        WindowTitle,
        WindowHelpContentType,
        WindowHelpContent,
    }

    /// <summary>
    /// This stub has five control types, while Paint.NET's PropertyControlType also has others,
    /// such as ColorWheel and RadioButton, so no control type beyond these five can be set through
    /// this stub.
    /// </summary>
    public enum PropertyControlType
    {
        CheckBox,
        TextBox,
        Slider,
        DropDown,
        AngleChooser,
    }

    public enum SliderControlStyle
    {
        Default,
        HueCentered,
        SaturationHue,
    }

    public enum WindowHelpContentType
    {
        None,
        PlainText,
    }

    public abstract class ControlInfo
    {
        private readonly List<ControlInfo> childControls = new List<ControlInfo>();

        public IList<ControlInfo> ChildControls => childControls.AsReadOnly();

        public void AddChildControl(ControlInfo child) => childControls.Add(child);

        /// <summary>Searches this control and all below it.</summary>
        public PropertyControlInfo FindControlForPropertyName(object propertyName)
        {
            if (this is PropertyControlInfo own && Equals(own.Property.Name, propertyName)) return own;
            return childControls.Select(child => child.FindControlForPropertyName(propertyName)).FirstOrDefault(found => found != null);
        }

        public void SetPropertyControlValue(object propertyName, ControlInfoPropertyNames controlPropertyName, object value) =>
            Find(propertyName).ControlValues[controlPropertyName] = value;

        public void SetPropertyControlType(object propertyName, PropertyControlType controlType) =>
            Find(propertyName).ControlType = controlType;

        private PropertyControlInfo Find(object propertyName) =>
            FindControlForPropertyName(propertyName) ?? throw new KeyNotFoundException($"no control for property {propertyName}");
    }

    /// <summary>The control that edits one property.</summary>
    public sealed class PropertyControlInfo : ControlInfo
    {
        private readonly Dictionary<object, string> valueDisplayNames = new Dictionary<object, string>();

        private PropertyControlInfo(Property property, PropertyControlType controlType)
        {
            Property = property;
            ControlType = controlType;
        }

        public Property Property { get; }
        public PropertyControlType ControlType { get; set; }
        public IDictionary<ControlInfoPropertyNames, object> ControlValues { get; } = new Dictionary<ControlInfoPropertyNames, object>();

        public static PropertyControlInfo CreateFor(Property property)
        {
            switch (property)
            {
                case BooleanProperty _: return new PropertyControlInfo(property, PropertyControlType.CheckBox);
                case StringProperty _: return new PropertyControlInfo(property, PropertyControlType.TextBox);
                case StaticListChoiceProperty _: return new PropertyControlInfo(property, PropertyControlType.DropDown);
                case Int32Property _:
                case DoubleProperty _: return new PropertyControlInfo(property, PropertyControlType.Slider);
                default: throw new ArgumentException($"no control for a {property.GetType().Name}", nameof(property));
            }
        }

        public void SetValueDisplayName(object value, string displayName) => valueDisplayNames[value] = displayName;

        /// <summary>The name set for a choice, else the choice's own text.</summary>
        public string GetValueDisplayName(object value) =>
            valueDisplayNames.TryGetValue(value, out string name) ? name : value.ToString();
    }

    public sealed class TabPageControlInfo : ControlInfo
    {
        public string Text { get; set; }
    }

    /// <summary>Tabs, with the selected one's index kept in a TabContainerStateProperty.</summary>
    public sealed class TabContainerControlInfo : ControlInfo
    {
        public TabContainerControlInfo(Property stateProperty)
        {
            StateProperty = stateProperty;
        }

        public Property StateProperty { get; }

        public void AddTab(TabPageControlInfo tab) => AddChildControl(tab);
    }
}
