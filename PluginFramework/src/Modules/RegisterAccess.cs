/*
 * Reads and writes one register through the API. The text box is two-way bound to the persisted
 * denotation, and Read (the button, or Enter in that box) reads the register named by the
 * validated denotation, then show rebuilds one label and text box per field. Write (the button, or
 * Enter in any field box) reads the register again, copies every parsed field value into it,
 * writes it and reads it back, so the panel shows what the register now holds. The message of any
 * exception from these steps goes to the red text under the fields, and a successful read clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Lorvedor.Settings;
using LorvedorTofApiExt;
using LorvedorTofApiExt.Classes;

namespace Lorvedor.PluginFramework.Modules
{
    public class RegisterAccessSettings : ModuleSettings
    {
        /// <summary>
        /// The register: its name, "address: name" or an address.
        /// </summary>
        protected SettingStringString registerDenotation_ = new SettingStringString("");
        /// <summary>
        /// The persisted value that the denotation box is bound to; read and write use the
        /// validated one below.
        /// </summary>
        [Persistent]
        public string RegisterDenotation { get => registerDenotation_.targetVal; set => registerDenotation_.setTarget(value, nameof(RegisterDenotation)); }
        [Validated]
        public string registerDenotation { get => registerDenotation_.sourceVal; set => registerDenotation_.setSource(value, nameof(registerDenotation)); }
    }

    /// <summary>
    /// A panel that reads one register through the API, shows its raw value and its fields, and
    /// writes the fields back.
    /// </summary>
    public class RegisterAccess : Module
    {
        private readonly TextBox denotation_ = new TextBox() { MinWidth = 140, Margin = new Thickness(2), VerticalContentAlignment = VerticalAlignment.Center };
        private readonly TextBlock raw_ = new TextBlock() { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center, FontFamily = new FontFamily("Consolas") };
        private readonly Grid fields_ = new Grid();
        private readonly TextBlock error_ = new TextBlock() { Foreground = Brushes.Red, TextWrapping = TextWrapping.Wrap };
        /// <summary>
        /// Pairs each field name with its box, in the register's field order; write walks this
        /// list, so it must match the boxes on screen.
        /// </summary>
        private readonly List<Tuple<string, TextBox>> fieldBoxes_ = new List<Tuple<string, TextBox>>();

        public RegisterAccessSettings settings { get; }

        public RegisterAccess(LorvedorTofApi lorvedorTofApi, IModuleHost moduleHost, Dictionary<string, object> dic)
            : base(lorvedorTofApi, moduleHost)
        {
            settings = new RegisterAccessSettings();
            settings.init(dic);

            denotation_.SetBinding(TextBox.TextProperty, new Binding(nameof(RegisterAccessSettings.RegisterDenotation)) { Source = settings, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            denotation_.KeyDown += (sender, e) => { if (e.Key == Key.Enter) read(); };
            var top = new DockPanel();
            // These buttons are docked right and added in this order, so from left to right they
            // show as Read, Write, Clone, ✕; the denotation box then docks left and the raw text
            // fills what is left.
            foreach (Tuple<string, Action> button in new[]
            {
                Tuple.Create("✕", (Action)(() => moduleHost_.closeModule(this))),
                Tuple.Create("Clone", (Action)(() => moduleHost_.cloneModule(this))),
                Tuple.Create("Write", (Action)write),
                Tuple.Create("Read", (Action)read),
            })
            {
                var b = new Button() { Content = button.Item1, Margin = new Thickness(2), Padding = new Thickness(4, 0, 4, 0) };
                Action action = button.Item2;
                b.Click += (sender, e) => action();
                DockPanel.SetDock(b, Dock.Right);
                top.Children.Add(b);
            }
            top.Children.Add(denotation_);
            top.Children.Add(raw_);
            // The first column fits the field names and the second stretches, so the value boxes
            // take the remaining width.
            fields_.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            fields_.ColumnDefinitions.Add(new ColumnDefinition());

            var layout = new StackPanel() { Margin = new Thickness(2) };
            layout.Children.Add(top);
            layout.Children.Add(fields_);
            layout.Children.Add(error_);
            Content = layout;

            Loaded += (sender, e) =>
            {
                // Loaded can fire again when the panel is put back into a window, so each load
                // with a connected device and a non-blank denotation reads the register anew.
                if (lorvedorTofApi_.isConnected && !string.IsNullOrWhiteSpace(settings.registerDenotation))
                    read();
            };
        }

        private void read()
        {
            try
            {
                // show runs before the error is cleared, so a read or show that throws leaves its
                // own message instead.
                show(lorvedorTofApi_.readRegister(settings.registerDenotation));
                error_.Text = "";
            }
            catch (Exception ex)
            {
                error_.Text = ex.Message;
            }
        }

        /// <summary>
        /// Writes the field values as typed, by read-modify-write, then reads the register back.
        /// </summary>
        private void write()
        {
            try
            {
                // A fresh read gives the register its current value, so bits outside the listed
                // fields keep what the read returned.
                Register register = lorvedorTofApi_.readRegister(settings.registerDenotation);
                foreach (Tuple<string, TextBox> field in fieldBoxes_)
                {
                    // A box that does not parse with the current culture, e.g. "0x1F", stops the
                    // loop by throwing, so register.write is never reached and nothing is written.
                    if (!double.TryParse(field.Item2.Text, out double value))
                        throw new FormatException("Field " + field.Item1 + ": not a number");
                    register[field.Item1] = value;
                }
                register.write();
                // Reading back redraws the fields from the register, so a value that was changed
                // on the way in shows as it ended up.
                read();
            }
            catch (Exception ex)
            {
                error_.Text = ex.Message;
            }
        }

        private void show(Register register)
        {
            // X4 gives at least four upper-case hex digits, e.g. address 26 shows as "001A".
            raw_.Text = register.name + " @ 0x" + register.address.ToString("X4") + " = " + register;
            // Rows, children and the field list are cleared together, so a register with fewer
            // fields leaves no stale boxes; one with no fields leaves the grid empty.
            fields_.Children.Clear();
            fields_.RowDefinitions.Clear();
            fieldBoxes_.Clear();
            foreach (string name in register.fieldNames)
            {
                int row = fields_.RowDefinitions.Count;
                fields_.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                var label = new TextBlock() { Text = name, Margin = new Thickness(2, 1, 8, 1), VerticalAlignment = VerticalAlignment.Center };
                var box = new TextBox() { Text = register[name].ToString(), Margin = new Thickness(2, 1, 2, 1) };
                // Enter in any one box writes all the fields, not only this one.
                box.KeyDown += (sender, e) => { if (e.Key == Key.Enter) write(); };
                Grid.SetRow(label, row);
                Grid.SetRow(box, row);
                Grid.SetColumn(box, 1);
                fields_.Children.Add(label);
                fields_.Children.Add(box);
                fieldBoxes_.Add(Tuple.Create(name, box));
            }
        }
    }
}
