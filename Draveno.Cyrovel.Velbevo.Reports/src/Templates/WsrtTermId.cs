/*
 * Represents a dictionary term identifier in one of three forms chosen from the input text: a
 * plain digit string held as a number, a dotted list of numbers with an optional trailing letter
 * part, or any other text held as an interned string. Digit parts are stored with a "1" put in
 * front, so leading zeros survive parsing and are stripped again when the identifier is turned
 * back into text. Equality, hashing and ordering all work on the chosen form, so two identifiers
 * match only if their texts parse to the same form with the same parts. An identifier can also be
 * compared with a raw string, which is parsed first.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates
{
    public class WsrtTermId : IEquatable<WsrtTermId>, IComparable<WsrtTermId>
    {
        /// <summary>
        /// The declared order matters: CompareTo first compares forms by this enum, so every String
        /// identifier sorts before every Long one, and every Long one before every IntArray one.
        /// </summary>
        private enum ValueType
        {
            String,
            Long,
            IntArray
        }

        /// <summary>
        /// Put in front of digit text before parsing, so "007" becomes 1007 and "7" becomes 17 and
        /// the two stay distinct. ToString drops the first character to recover the text.
        /// </summary>
        private const string LEADING_ZERO_HOLDER = "1";
        private const char INT_ARRAY_DELIMITER = '.';

        private readonly ValueType _valueType;
        private readonly long? _lId;
        private readonly string _sId;
        private readonly int[] _aiId;
        /// <summary>
        /// Needs at least two dot-separated digit groups, optionally followed by one group of
        /// letters, e.g. "01.2" or "3.14.a". Texts such as "5" or "a.b" do not match.
        /// </summary>
        private static readonly Regex ArrayPattern = new Regex(@"^\d+\.\d+(\.\d+)*(\.\p{L}+)?$");

        public WsrtTermId()
        {
            _valueType = ValueType.String;
            _sId = string.Empty;
        }

        public WsrtTermId(string value)
        {
            _sId = string.Empty;
            long lValue;
            // NumberStyles.None admits digits only, with no sign or spaces. With the prefix a Long
            // holds up to 18 digits; a longer digit string overflows and falls through to the
            // later branches, ending up as a String when it has no dots.
            if (!string.IsNullOrEmpty(value) && Int64.TryParse(LEADING_ZERO_HOLDER + value, NumberStyles.None, null, out lValue))
            {
                _lId = lValue >=0 ? Int64.Parse(LEADING_ZERO_HOLDER + value) : lValue;
                _valueType = ValueType.Long;
            }
            else if (!string.IsNullOrEmpty(value) && ArrayPattern.IsMatch(value))
            {
                // Traced for "01.2.a": the parts "01" and "2" parse as 101 and 12, and "1a" fails
                // on the last part, so "a" becomes the suffix and the array is cut to two
                // elements. A failing part anywhere but last throws. This includes a numeric part
                // of ten or more digits, which overflows Int32 with the prefix; such a part in
                // last place is kept as the suffix text instead.
                var parts = value.Split(INT_ARRAY_DELIMITER);
                _aiId = new int[parts.Length];
                for (int i = 0; i < parts.Length; ++i)
                {
                    if(!Int32.TryParse(LEADING_ZERO_HOLDER+parts[i], out _aiId[i]))
                    {
                        if (i != parts.Length - 1)
                        {
                            throw new Exception(string.Format("Неверный формат элемента справочника: {0}", value));
                        }
                        _sId = parts[i];
                    }
                }
                if (!string.IsNullOrEmpty(_sId))
                {
                    var buffer = new int[parts.Length-1];
                    Array.Copy(_aiId, buffer, parts.Length-1);
                    _aiId = buffer;
                }
                _valueType = ValueType.IntArray;
            }
            else
            {
                // A null value and any text that fits neither numeric form become a String.
                // Interning lets equal texts share one instance.
                _sId = String.Intern(value ?? String.Empty);
                _valueType = ValueType.String;
            }
        }

        /// <summary>
        /// Within one form, Long compares the prefixed numbers, so shorter digit strings sort
        /// first: "9" is 19 and "00" is 100, hence "9" &lt; "00". IntArray compares element by
        /// element, then by count, then the suffix ordinally, and String compares ordinally.
        /// </summary>
        public int CompareTo(WsrtTermId other)
        {
            int iResult = 0;

            if ((iResult = _valueType.CompareTo(other._valueType)) != 0)
            {
                return iResult;
            }

            switch (_valueType)
            {
                case ValueType.Long:
                    return Nullable.Compare(_lId, other._lId);

                case ValueType.String:
                    return String.CompareOrdinal(_sId, other._sId);
                case ValueType.IntArray:
                    for (int i = 0; i < Math.Min(_aiId.Length, other._aiId.Length); ++i)
                    {
                        if ((iResult = _aiId[i].CompareTo(other._aiId[i])) != 0)
                        {
                            return iResult;
                        }
                    }
                    if ((iResult = _aiId.Length.CompareTo(other._aiId.Length)) != 0)
                    {
                        return iResult;
                    }
                    iResult = string.CompareOrdinal(_sId, other._sId);
                    break;
            }
            return iResult;
        }

        public override string ToString()
        {
            switch (_valueType)
            {
                case ValueType.Long:
                    if (_lId != null)
                    {
                        return _lId.ToString().Remove(0, 1); //цифру "1" отрезаем всегда - ибо она была добавлена искусственным образом
                    }

                    break;
                case ValueType.IntArray:
                    {
                        var value = new System.Text.StringBuilder();
                        for (int i = 0; i < _aiId.Length; ++i)
                        {
                            if (value.Length > 0)
                            {
                                value.Append(INT_ARRAY_DELIMITER);
                            }
                            value.Append(_aiId[i].ToString().Remove(0, 1)); //цифру "1" отрезаем всегда - ибо она была добавлена искусственным образом
                        }

                        if (!string.IsNullOrEmpty(_sId))
                        {
                            value.Append(INT_ARRAY_DELIMITER);
                            value.Append(_sId); 
                        }
                        return value.ToString();
                    }

                case ValueType.String:
                    return _sId ?? String.Empty;
            }
            return String.Empty;
        }

        /// <summary>
        /// Two identifiers are equal only when their forms match. For IntArray the counts, every
        /// element and the suffix must all agree; the suffix is never null there because the
        /// constructor sets it to an empty string first.
        /// </summary>
        public bool Equals(WsrtTermId other)
        {
            if ((object)other == null)
                return false;

            if ((object)this == (object)other)
                return true;

            if (_valueType == other._valueType)
            {
                switch (_valueType)
                {
                    case ValueType.Long:
                        return _lId.Equals(other._lId);

                    case ValueType.String:
                        return _sId.Equals(other._sId);
                    case ValueType.IntArray:
                        if (_aiId.Length == other._aiId.Length)
                        {
                            for (int i = 0; i < _aiId.Length; ++i)
                            {
                                if (!_aiId[i].Equals(other._aiId[i]))
                                {
                                    return false;
                                }        
                            }

                            return _sId.Equals(other._sId);
                        }
                        break;
                }
            }
            return false;
        }

        public static bool Equals(WsrtTermId a, WsrtTermId b)
        {
            if ((object)a == null)
                return (object)b == null;

            return a.Equals(b);
        }

        public static bool operator ==(WsrtTermId a, WsrtTermId b)
        {
            return Equals(a, b);
        }

        public static bool operator !=(WsrtTermId a, WsrtTermId b)
        {
            return !Equals(a, b);
        }

        /// <summary>
        /// A string argument is parsed into an identifier first, so id.Equals("007") is true for an
        /// id built from "007" but false for one built from "7". Any other type whose runtime type
        /// differs from this one's gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (GetType() != obj.GetType() && !(obj is string)) return false;

            var termId = obj is string ? new WsrtTermId((string)obj) : (WsrtTermId)obj;
            return Equals(termId);
        }

        /// <summary>
        /// Combines the hash codes of the non-null inputs. It multiplies the running hash by b and
        /// then advances b by a fixed factor, so the result depends on element order.
        /// </summary>
        private static int RsHash(params object[] input)
        {
            var b = 63689;
            var hash = 0;

            foreach (var t in input)
            {
                if (t != null)
                {
                    hash = hash*b + t.GetHashCode();
                    b = b*378551;
                }
            }

            return hash;
        }

        /// <summary>
        /// Built only from the fields that Equals compares, so equal identifiers hash alike.
        /// IntArray hashes its elements in order and mixes in the suffix with XOR when one is
        /// present.
        /// </summary>
        public override int GetHashCode()
        {
            switch (_valueType)
            {
                case ValueType.Long:
                    return _lId.GetHashCode();

                case ValueType.String:
                    return _sId.GetHashCode();
                case ValueType.IntArray:
                    if (_aiId != null && _aiId.Length != 0)
                    {
                        var result = RsHash(Array.ConvertAll(_aiId, part => (object)part));
                        if (_sId != null && _sId != string.Empty)
                        {
                            result ^= _sId.GetHashCode();
                        }
                        return result;
                    }
                    break;
            }

            return string.Empty.GetHashCode();
        }
    }
}
