/*
 * Attaches text validation to WPF TextBoxes through an attached property. Setting Validate to a
 * ValidationType wires TextChanged and Loaded handlers. Setting it back to None unwires them and
 * restores the box's look. Each event runs Validate, which picks a checker by the attached value.
 * It then either marks the box with a red background, border and tooltip message, or clears those
 * local values. Validate is public, so callers can also check a box on demand and use its result.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TyrantSuite.Class
{
    public static class InputValidator
    {
        public static readonly DependencyProperty ValidateProperty =
            DependencyProperty.RegisterAttached(
                "Validate",
                typeof(ValidationType),
                typeof(InputValidator),
                new PropertyMetadata(ValidationType.None, OnValidateChanged));

        public static void SetValidate(DependencyObject element, ValidationType value)
            => element.SetValue(ValidateProperty, value);

        public static ValidationType GetValidate(DependencyObject element)
            => (ValidationType)element.GetValue(ValidateProperty);

        private static void OnValidateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox tb) return;

            // Unsubscribing first means that switching from one non-None type to another leaves
            // exactly one handler of each kind, since removing a handler that is not attached does
            // nothing.
            tb.TextChanged -= OnTextChanged;
            tb.Loaded -= OnLoaded;

            if ((ValidationType)e.NewValue != ValidationType.None)
            {
                tb.TextChanged += OnTextChanged;
                // Loaded validates text already present when the box first appears, before any
                // edit raises TextChanged.
                tb.Loaded += OnLoaded;
            }
            else
            {
                RestoreDefaults(tb);
            }
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb && !IsDesignMode(tb))
                Validate(tb);
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Skipped in the designer so markup previews keep their normal look.
            if (sender is TextBox tb && !IsDesignMode(tb))
                Validate(tb);
        }

        private static bool IsDesignMode(DependencyObject d)
            => System.ComponentModel.DesignerProperties.GetIsInDesignMode(d);

        public static bool Validate(TextBox tb)
        {
            var vt = GetValidate(tb);
            // None and any unlisted type count as valid, so the box is reset rather than flagged.
            bool valid = vt switch
            {
                ValidationType.IP           => IsValidIP(tb.Text),
                ValidationType.Port         => IsValidPort(tb.Text),
                ValidationType.Byte         => IsValidByte(tb.Text),
                ValidationType.UInt16       => IsValidUInt16(tb.Text),
                ValidationType.PositiveInt  => IsValidPositiveInt(tb.Text),
                ValidationType.Hex          => IsValidHex(tb.Text),
                _                           => true
            };

            if (valid)
                RestoreDefaults(tb);
            else
                ApplyError(tb, vt);

            return valid;
        }

        private static void ApplyError(TextBox tb, ValidationType vt)
        {
            tb.Background  = new SolidColorBrush(Color.FromArgb(50, 220, 50, 50));
            tb.BorderBrush = new SolidColorBrush(Color.FromRgb(200, 60, 60));
            tb.BorderThickness = new Thickness(1.5);
            tb.ToolTip = GetErrorMessage(vt);
        }

        private static void RestoreDefaults(TextBox tb)
        {
            // ClearValue removes only the local values set by ApplyError, letting style or theme
            // values apply again.
            tb.ClearValue(Control.BackgroundProperty);
            tb.ClearValue(Control.BorderBrushProperty);
            tb.ClearValue(Control.BorderThicknessProperty);
            tb.ToolTip = null;
        }

        private static string GetErrorMessage(ValidationType vt) => vt switch
        {
            ValidationType.IP          => "Enter a valid IP address (e.g. 192.168.1.1)",
            ValidationType.Port        => "Enter a valid port number (1 - 65535)",
            ValidationType.Byte        => "Enter a number between 0 and 255",
            ValidationType.UInt16      => "Enter a number between 0 and 65535",
            ValidationType.PositiveInt => "Enter a positive integer",
            ValidationType.Hex         => "Enter a valid hexadecimal value (e.g. FF A0 1B)",
            _                          => "Invalid value"
        };

        /// <summary>
        /// Trimming lets surrounding spaces pass, and IPv6 text parses as well as IPv4.
        /// </summary>
        private static bool IsValidIP(string s)
            => IPAddress.TryParse(s.Trim(), out _);

        /// <summary>
        /// Accepts 1 through 65535: "0" and "65536" both fail, as does empty text.
        /// </summary>
        private static bool IsValidPort(string s)
            => int.TryParse(s, out int n) && n >= 1 && n <= 65535;

        /// <summary>
        /// The range comes from byte parsing: "255" passes, while "256" and "-1" fail.
        /// </summary>
        private static bool IsValidByte(string s)
            => byte.TryParse(s, out _);

        private static bool IsValidUInt16(string s)
            => ushort.TryParse(s, out _);

        private static bool IsValidPositiveInt(string s)
            => int.TryParse(s, out int n) && n > 0;

        private static bool IsValidHex(string s)
        {
            // Blank text is accepted, unlike the numeric checks, where empty text fails parsing.
            if (string.IsNullOrWhiteSpace(s)) return true;
            // Splitting on single spaces yields empty parts for runs of spaces, and those are
            // skipped. Every other part must be one or two hex digits, so "FF A0 1B" passes while
            // "FFA" or "0xFF" fails.
            foreach (var part in s.Trim().Split(' '))
                if (part.Length > 0 && !Regex.IsMatch(part, @"^[0-9A-Fa-f]{1,2}$"))
                    return false;
            return true;
        }
    }
}
