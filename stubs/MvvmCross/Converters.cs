// Stand-in for MvvmCross 5's value converters (MvvmCross.Platform.Converters), the converter
// registry bindings look names up in, and the colour plugin's colour (MvvmCross.Platform.UI).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MvvmCross.Platform.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// Typed base: the untyped calls convert the value to TFrom (or TTo back) before the typed ones.
    /// </summary>
    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(To<TFrom>(value), targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(To<TTo>(value), targetType, parameter, culture);

        private static T To<T>(object value)
        {
            if (value == null) return default(T);
            if (value is T typed) return typed;
            if (typeof(T).IsEnum) return (T)Enum.ToObject(typeof(T), value);
            return (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
    }

    public interface IMvxValueConverterLookup
    {
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry, IMvxValueConverterLookup
    {
        private readonly Dictionary<string, IMvxValueConverter> _converters = new Dictionary<string, IMvxValueConverter>();

        public void AddOrOverwrite(string name, IMvxValueConverter converter) => _converters[name] = converter;

        /// <summary>
        /// A name that was never registered throws KeyNotFoundException in this stub, unlike the
        /// MvvmCross registry, whose Find returns null for an unknown name.
        /// </summary>
        public IMvxValueConverter Find(string name)
            => _converters.TryGetValue(name, out var converter) ? converter : throw new KeyNotFoundException("No converter named " + name);
    }
}

namespace MvvmCross.Platform.UI
{
    public class MvxColor
    {
        public MvxColor(int red, int green, int blue, int alpha = 255)
        {
            R = red;
            G = green;
            B = blue;
            A = alpha;
        }

        public int R { get; }
        public int G { get; }
        public int B { get; }
        public int A { get; }
    }
}
