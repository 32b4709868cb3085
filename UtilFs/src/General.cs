/*
 * Wraps .NET dictionary look-ups, GUID parsing and FSharp.Core option helpers so that C# code can
 * produce and consume F# option types instead of out parameters. The dictionary helpers funnel
 * into two look-ups: one through IReadOnlyDictionary and one on the concrete Dictionary. The
 * Option and ValueOption classes forward to FSharp.Core's modules. No state is shared between
 * members.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace UtilFs
{
    public static partial class General
    {
        /// <summary>
        /// Looks key up without throwing: ValueNone when it is absent.
        /// </summary>
        public static FSharpValueOption<V> tryGetValue<K, V>(IReadOnlyDictionary<K, V> dict, K key) =>
            dict.TryGetValue(key, out V value) ? FSharpValueOption<V>.NewValueSome(value) : FSharpValueOption<V>.ValueNone;

        /// <summary>
        /// The same look-up, called on the Dictionary itself rather than through its interface.
        /// </summary>
        public static FSharpValueOption<V> TryGetValueFast<K, V>(Dictionary<K, V> dict, K key) =>
            dict.TryGetValue(key, out V value) ? FSharpValueOption<V>.NewValueSome(value) : FSharpValueOption<V>.ValueNone;

        /// <summary>
        /// Alias of TryGetValueFast. Like tryFind and TryGet below, it takes the concrete
        /// Dictionary, so a caller holding only an IReadOnlyDictionary must use findValue or
        /// tryFindValue instead.
        /// </summary>
        public static FSharpValueOption<V> tryGetValueV<K, V>(Dictionary<K, V> dict, K key) => TryGetValueFast(dict, key);

        public static FSharpValueOption<V> tryFind<K, V>(Dictionary<K, V> dict, K key) => TryGetValueFast(dict, key);

        public static FSharpValueOption<V> TryGet<K, V>(Dictionary<K, V> dict, K key) => TryGetValueFast(dict, key);

        /// <summary>
        /// Alias of tryGetValue. It accepts any IReadOnlyDictionary, and Dictionary is one.
        /// </summary>
        public static FSharpValueOption<V> findValue<K, V>(IReadOnlyDictionary<K, V> dict, K key) => tryGetValue(dict, key);

        public static FSharpValueOption<V> tryFindValue<K, V>(IReadOnlyDictionary<K, V> dict, K key) => tryGetValue(dict, key);

        /// <summary>
        /// Curried reference equality.
        /// </summary>
        public static FSharpFunc<T, FSharpFunc<T, bool>> isSameObject<T>() =>
            FuncConvert.FromFunc<T, T, bool>((x, y) => ReferenceEquals(x, y));

        /// <summary>
        /// Built once and stored as an F# function value, so F# code can pass it as an argument
        /// without wrapping it. Any text that Guid.TryParse rejects, null included, gives
        /// ValueNone.
        /// </summary>
        public static FSharpFunc<string, FSharpValueOption<Guid>> tryParseGuid { get; } =
            FuncConvert.FromFunc<string, FSharpValueOption<Guid>>(s =>
                Guid.TryParse(s, out Guid g) ? FSharpValueOption<Guid>.NewValueSome(g) : FSharpValueOption<Guid>.ValueNone);

        /// <summary>
        /// Pairs the first four, then takes the fifth. For (3, 9, 2, 7, 5): Max(3,9)=9, Max(2,7)=7,
        /// Max(9,7)=9, then Max(9,5)=9.
        /// </summary>
        public static int max5(int a, int b, int c, int d, int e) => Math.Max(Math.Max(Math.Max(a, b), Math.Max(c, d)), e);

        /// <summary>
        /// Builds a value option from C# without spelling out FSharpValueOption; a null reference
        /// still gives ValueSome.
        /// </summary>
        public static FSharpValueOption<T> VSome<T>(T value) => FSharpValueOption<T>.NewValueSome(value);

        public static FSharpValueOption<T> VNone<T>() => FSharpValueOption<T>.ValueNone;
    }

    public static partial class Option
    {
        public static FSharpValueOption<T> toValueOption<T>(FSharpOption<T> option) => OptionModule.ToValueOption(option);

        /// <summary>
        /// option when it is Some, else ifNone (F# argument order).
        /// </summary>
        public static FSharpOption<T> orElse<T>(FSharpOption<T> ifNone, FSharpOption<T> option) => OptionModule.OrElse(ifNone, option);

        /// <summary>
        /// Takes its arguments in F# order, with the default first. It gives the option's value
        /// when Some, else defaultValue.
        /// </summary>
        public static T getOrElse<T>(T defaultValue, FSharpOption<T> option) => OptionModule.DefaultValue(defaultValue, option);
    }

    public static partial class ValueOption
    {
        public static T getOrElse<T>(T defaultValue, FSharpValueOption<T> voption) => Microsoft.FSharp.Core.ValueOption.DefaultValue(defaultValue, voption);

        public static FSharpOption<T> toOption<T>(FSharpValueOption<T> voption) => Microsoft.FSharp.Core.ValueOption.ToOption(voption);
    }
}
