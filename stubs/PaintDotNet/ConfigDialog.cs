// Part of the stand-in for Paint.NET's API (the host that loads the effect), which can't be had
// here: the configuration dialog that the host builds from an effect's properties, in Windows Forms.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PaintDotNet.IndirectUI;
using PaintDotNet.PropertySystem;

namespace PaintDotNet.Effects
{
    /// <summary>
    /// The dialog only edits values. Nothing is rendered while it is open, whereas Paint.NET's
    /// dialog re-renders the effect on the canvas as each value changes.
    /// </summary>
    public sealed class PropertyBasedEffectConfigDialog : Form
    {
        private readonly PropertyCollection props;

        public PropertyBasedEffectConfigDialog(PropertyBasedEffect effect)
        {
            props = effect.CreatePropertyCollection();
            ControlInfo ui = effect.CreateConfigUI(props);
            PropertyCollection window = effect.CreateWindowProperties();
            Text = (string)window[ControlInfoPropertyNames.WindowTitle].Value;
            ClientSize = new Size(420, 460);

            var tabs = new TabControl { Dock = DockStyle.Fill };
            IEnumerable<ControlInfo> pages = ui is TabPageControlInfo ? new[] { ui } : ui.ChildControls;
            foreach (TabPageControlInfo page in pages.OfType<TabPageControlInfo>())
            {
                var rows = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
                foreach (PropertyControlInfo control in page.ChildControls.OfType<PropertyControlInfo>()) AddRow(rows, control);
                var tabPage = new TabPage(page.Text);
                tabPage.Controls.Add(rows);
                tabs.TabPages.Add(tabPage);
            }
            if (ui is TabContainerControlInfo container)
            {
                tabs.SelectedIndex = (int)container.StateProperty.Value;
                tabs.SelectedIndexChanged += (s, e) => container.StateProperty.Value = tabs.SelectedIndex;
                container.StateProperty.ValueChanged += (s, e) => tabs.SelectedIndex = (int)container.StateProperty.Value;
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            if (Equals(window[ControlInfoPropertyNames.WindowHelpContentType].Value, WindowHelpContentType.PlainText))
            {
                var help = new Button { Text = "Help" };
                help.Click += (s, e) => MessageBox.Show(this, (string)window[ControlInfoPropertyNames.WindowHelpContent].Value, Text);
                buttons.Controls.Add(help);
            }
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.Add(tabs);
            Controls.Add(buttons);
        }

        /// <summary>The dialog's values; setting it moves them into the controls.</summary>
        public PropertyBasedEffectConfigToken EffectToken
        {
            get => new PropertyBasedEffectConfigToken(props);
            set
            {
                foreach (Property property in value.Properties) props[property.Name].Value = property.Value;
            }
        }

        private static void AddRow(Control rows, PropertyControlInfo info)
        {
            Property property = info.Property;
            T Value<T>(ControlInfoPropertyNames name, T otherwise) =>
                info.ControlValues.TryGetValue(name, out object v) ? (T)Convert.ChangeType(v, typeof(T)) : otherwise;
            string label = Value(ControlInfoPropertyNames.DisplayName, property.Name.ToString());
            string description = Value(ControlInfoPropertyNames.Description, "");
            if (label.Length > 0) rows.Controls.Add(new Label { Text = label.Trim(), AutoSize = true });

            Control control;
            Action refresh;
            switch (property)
            {
                case BooleanProperty boolean:
                    var box = new CheckBox { Text = description, AutoSize = true };
                    box.CheckedChanged += (s, e) => boolean.Value = box.Checked;
                    refresh = () => box.Checked = boolean.Value;
                    control = box;
                    description = "";
                    break;
                case StringProperty text:
                    bool multiline = Value(ControlInfoPropertyNames.Multiline, false);
                    var textBox = new TextBox { Multiline = multiline, Width = 380, Height = multiline ? 80 : 24, MaxLength = text.MaxLength };
                    textBox.TextChanged += (s, e) => text.Value = textBox.Text;
                    refresh = () => textBox.Text = text.Value;
                    control = textBox;
                    break;
                // Always a drop-down list, whatever control type the effect asks for. Paint.NET
                // can also show such a choice as radio buttons.
                case StaticListChoiceProperty choice:
                    var list = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 380 };
                    list.Items.AddRange(choice.ValueChoices.Select(info.GetValueDisplayName).ToArray<object>());
                    list.SelectedIndexChanged += (s, e) => choice.Value = choice.ValueChoices[list.SelectedIndex];
                    refresh = () => list.SelectedIndex = Array.IndexOf(choice.ValueChoices, choice.Value);
                    control = list;
                    break;
                default:
                    // An Int32Property or a DoubleProperty, whatever its slider or angle style.
                    bool whole = property is Int32Property;
                    var number = new NumericUpDown
                    {
                        Width = 120,
                        Minimum = Convert.ToDecimal(whole ? ((Int32Property)property).MinValue : ((DoubleProperty)property).MinValue),
                        Maximum = Convert.ToDecimal(whole ? ((Int32Property)property).MaxValue : ((DoubleProperty)property).MaxValue),
                        DecimalPlaces = Value(ControlInfoPropertyNames.DecimalPlaces, whole ? 0 : 2),
                        Increment = Value(ControlInfoPropertyNames.UpDownIncrement, 1m),
                    };
                    number.ValueChanged += (s, e) => property.Value = whole ? (object)(int)number.Value : (double)number.Value;
                    refresh = () => number.Value = Convert.ToDecimal(property.Value);
                    control = number;
                    break;
            }
            refresh();
            control.Enabled = !property.ReadOnly;
            property.ValueChanged += (s, e) => refresh();
            property.ReadOnlyChanged += (s, e) => control.Enabled = !property.ReadOnly;
            rows.Controls.Add(control);
            if (description.Length > 0) rows.Controls.Add(new Label { Text = description, AutoSize = true });
        }
    }
}
