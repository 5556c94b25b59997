// Stand-in for FormsPinView's PinView (library not served here), written from PinLoginPage.xaml,
// PinSetupPage.xaml and their view models: PinLength, Validator, SuccessCommand, ErrorCommand and
// the colours. The keypad is stood in for by EnterDigit / EnterPin (tests, the start example).
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsPinView.Core
{
    public class PinView : ContentView
    {
        public static readonly BindableProperty PinLengthProperty =
            BindableProperty.Create(nameof(PinLength), typeof(int), typeof(PinView), 4);
        public static readonly BindableProperty ValidatorProperty =
            BindableProperty.Create(nameof(Validator), typeof(Func<IList<char>, bool>), typeof(PinView));
        public static readonly BindableProperty SuccessCommandProperty =
            BindableProperty.Create(nameof(SuccessCommand), typeof(ICommand), typeof(PinView));
        public static readonly BindableProperty ErrorCommandProperty =
            BindableProperty.Create(nameof(ErrorCommand), typeof(ICommand), typeof(PinView));
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(PinView), Color.Default);
        public static readonly BindableProperty RippleColorProperty =
            BindableProperty.Create(nameof(RippleColor), typeof(Color), typeof(PinView), Color.Default);
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(PinView), Color.Default);

        readonly List<char> _entered = new List<char>();

        public int PinLength { get => (int)GetValue(PinLengthProperty); set => SetValue(PinLengthProperty, value); }
        public Func<IList<char>, bool> Validator { get => (Func<IList<char>, bool>)GetValue(ValidatorProperty); set => SetValue(ValidatorProperty, value); }
        public ICommand SuccessCommand { get => (ICommand)GetValue(SuccessCommandProperty); set => SetValue(SuccessCommandProperty, value); }
        public ICommand ErrorCommand { get => (ICommand)GetValue(ErrorCommandProperty); set => SetValue(ErrorCommandProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color RippleColor { get => (Color)GetValue(RippleColorProperty); set => SetValue(RippleColorProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        /// <summary>
        /// Stands in for a keypad tap. When PinLength digits are in, the Validator is called with
        /// them: true runs SuccessCommand, false (or no Validator) runs ErrorCommand; then the
        /// entry is cleared.
        /// </summary>
        public void EnterDigit(char digit)
        {
            if (digit < '0' || digit > '9') throw new ArgumentException("A PIN digit is 0-9.", nameof(digit));
            _entered.Add(digit);
            if (_entered.Count < PinLength) return;

            var pin = _entered.ToArray();
            _entered.Clear();
            var ok = Validator?.Invoke(pin) ?? false;
            var command = ok ? SuccessCommand : ErrorCommand;
            if (command != null && command.CanExecute(null)) command.Execute(null);
        }

        /// <summary>Taps each digit of the text in turn.</summary>
        public void EnterPin(string pin)
        {
            foreach (var c in pin ?? "") EnterDigit(c);
        }
    }
}
