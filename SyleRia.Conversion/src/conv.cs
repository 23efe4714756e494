/*
 * Converts values to bool, char, the eight integer types, float and double. Overloads that take
 * the target type or a narrower type of the same signedness return the argument unchanged through
 * C#'s implicit widening. The object overloads turn a string or any primitive into text and hand
 * it to the target type's Parse, throwing TypeCastException for every other type. The integer
 * object overloads can also reject primitives of the opposite signedness, using IsTypeSigned and
 * IsTypeUnsigned. TypeCastException records the source and target types and builds its message
 * from them plus an optional reason.
 */
using System;

namespace	SyleRia.Conversion
{

	public sealed class TypeCaster
	{
		public static bool bool_cast(bool v)
		{
			return v;
		}
		/// <summary>
		/// A null argument fails at GetType with a NullReferenceException. A primitive is converted
		/// through its text, so an int 1 becomes "1", and bool.Parse then throws FormatException;
		/// only text such as "True" or "false" succeeds.
		/// </summary>
		public static bool bool_cast(object v)
		{
			Type	type	=	v.GetType();
			string	s;      // s holds Object's string value

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(bool));
			}

			return bool.Parse(s);
		}
		/*
		 * 
		 * char
		 * 
		 */
		public static char char_cast(char v)
		{
			return v;
		}
		/// <summary>
		/// char.Parse needs text of exactly one character, so an int 7 gives '7', while an int 65
		/// gives "65" and throws FormatException instead of yielding a character code.
		/// </summary>
		public static char char_cast(object v)
		{			
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(char));
			}

			return char.Parse(s);
		}
		/*
		 * 
		 * S/UN/byte
		 * 
		 */
		public static sbyte sbyte_cast(sbyte v)
		{
			return v;
		}	
		/// <summary>
		/// bAcceptUnsigned only decides whether byte, ushort, uint and ulong reach Parse; range is
		/// still checked by sbyte.Parse. For example, a byte 200 with the flag set becomes "200"
		/// and throws OverflowException.
		/// </summary>
		public static sbyte sbyte_cast(object v, bool bAcceptUnsigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				// float, double, char and bool match neither signedness test, so they always get
				// past this check and succeed only if their text parses.
				if (!bAcceptUnsigned && IsTypeUnsigned(type))
				{
					throw new TypeCastException(type, typeof(sbyte), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(sbyte));
			}

			return sbyte.Parse(s);
		}		
		/// <summary>
		/// Defaults to refusing unsigned sources, so a byte argument throws TypeCastException even
		/// when its value would fit.
		/// </summary>
		public static sbyte sbyte_cast(object v)
		{
			return sbyte_cast(v, false);
		}	
		public static byte byte_cast(byte v)
		{
			return v;
		}	
		/// <summary>
		/// The mirror of sbyte_cast. A signed source is allowed only when bAcceptSigned is true,
		/// and negative or oversized values then fail in byte.Parse. For example, an int -1 becomes
		/// "-1" and throws OverflowException.
		/// </summary>
		public static byte byte_cast(object v, bool bAcceptSigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptSigned && IsTypeSigned(type))
				{
					throw new TypeCastException(type, typeof(byte), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();

			}
			else
			{
				throw new TypeCastException(type, typeof(byte));
			}

			return byte.Parse(s);
		}
		/// <summary>
		/// Defaults to refusing signed sources, so a boxed int 5 throws TypeCastException, while
		/// the string "5" parses to 5.
		/// </summary>
		public static byte byte_cast(object v)
		{
			return byte_cast(v, false);
		}	
		/*
		 * 
		 * S/US/short
		 * 
		 */
		public static short short_cast(short v)
		{
			return v;
		}
		/// <summary>
		/// The sbyte range fits inside short, so the implicit widening cannot lose data. The same
		/// reasoning holds for every other non-object overload below.
		/// </summary>
		public static short short_cast(sbyte v)
		{
			return v;
		}	
		public static short short_cast(object v, bool bAcceptUnsigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptUnsigned && IsTypeUnsigned(type))
				{
					throw new TypeCastException(type, typeof(short), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(short));
			}

			return short.Parse(s);
		}
		public static short short_cast(object v)
		{
			return short_cast(v, false);
		}	
		public static ushort ushort_cast(ushort v)
		{
			return v;
		}	
		public static ushort ushort_cast(byte v)
		{
			return v;
		}	
		public static ushort ushort_cast(object v, bool bAcceptSigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptSigned && IsTypeSigned(type))
				{
					throw new TypeCastException(type, typeof(ushort), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();

			}
			else
			{
				throw new TypeCastException(type, typeof(ushort));
			}

			return ushort.Parse(s);
		}
		public static ushort ushort_cast(object v)
		{
			return ushort_cast(v, false);
		}
		
		/*
		 * 
		 * S/US/int
		 * 
		 */
		public static int int_cast(int v)
		{
			return v;
		}
		public static int int_cast(short v)
		{
			return v;
		}
		public static int int_cast(sbyte v)
		{
			return v;
		}
		/// <summary>
		/// Floating-point sources go through their text, so a double 2.0 prints as "2" and converts
		/// to 2, while 2.5 prints as "2.5" and int.Parse throws FormatException.
		/// </summary>
		public static int int_cast(object v, bool bAcceptUnsigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptUnsigned && IsTypeUnsigned(type))
				{
					throw new TypeCastException(type, typeof(int), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(int));
			}

			return int.Parse(s);
		}
		public static int int_cast(object v)
		{
			return int_cast(v, false);
		}
		public static uint uint_cast(uint v)
		{
			return v;
		}
		public static uint uint_cast(ushort v)
		{
			return v;
		}
		public static uint uint_cast(byte v)
		{
			return v;
		}
		/// <summary>
		/// An int 5 passes only when bAcceptSigned is true. The signedness test looks at the
		/// runtime type, not the value, so a non-negative int is refused just like a negative one.
		/// </summary>
		public static uint uint_cast(object v, bool bAcceptSigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptSigned && IsTypeSigned(type))
				{
					throw new TypeCastException(type, typeof(uint), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();

			}
			else
			{
				throw new TypeCastException(type, typeof(uint));
			}

			return uint.Parse(s);
		}
		public static uint uint_cast(object v)
		{
			return uint_cast(v, false);
		}
		/*
		 * 
		 * S/US/long
		 * 
		 */	
		public static long long_cast(long v)
		{
			return v;
		}
		public static long long_cast(int v)
		{
			return v;
		}
		public static long long_cast(short v)
		{
			return v;
		}
		public static long long_cast(sbyte v)
		{
			return v;
		}
		public static long long_cast(object v, bool bAcceptUnsigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptUnsigned && IsTypeUnsigned(type))
				{
					throw new TypeCastException(type, typeof(long), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(long));
			}

			return long.Parse(s);
		}
		public static long long_cast(object v)
		{
			return long_cast(v, false);
		}
		public static ulong ulong_cast(ulong v)
		{
			return v;
		}
		public static ulong ulong_cast(uint v)
		{
			return v;
		}
		public static ulong ulong_cast(ushort v)
		{
			return v;
		}
		public static ulong ulong_cast(byte v)
		{
			return v;
		}
		public static ulong ulong_cast(object v, bool bAcceptSigned)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				if (!bAcceptSigned && IsTypeSigned(type))
				{
					throw new TypeCastException(type, typeof(ulong), "Cannot convert between signed and unsigned");
				}
				s = v.ToString();

			}
			else
			{
				throw new TypeCastException(type, typeof(ulong));
			}

			return ulong.Parse(s);
		}
		public static ulong ulong_cast(object v)
		{
			return ulong_cast(v, false);
		}
		/*
		 * 
		 * float/double
		 * 
		 */
		public static float float_cast(float v)
		{
			return v;
		}

		/// <summary>
		/// float.Parse uses the current culture, so the text of a primitive and the expected
		/// decimal separator come from the same culture.
		/// </summary>
		public static float float_cast(object v)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(float));
			}

			return float.Parse(s);
		}
		public static double double_cast(double v)
		{
			return v;
		}	
		public static double double_cast(float v)
		{
			return v;
		}	
		public static double double_cast(object v)
		{
			Type	type	=	v.GetType();
			string	s;

			if (type == typeof(string))
			{
			   s = (string)v;
			}
			else if (type.IsPrimitive)
			{
				s = v.ToString();
			}
			else
			{
				throw new TypeCastException(type, typeof(double));
			}

			return double.Parse(s);
		}
		/// <summary>
		/// Only the four signed integer types count. Floating-point types, char and bool return
		/// false, so the unsigned casts never reject them on signedness.
		/// </summary>
		private static bool IsTypeSigned(Type type)
		{
			return
				type == typeof(sbyte)	||
				type == typeof(short)	||
				type == typeof(int)	||
				type == typeof(long);
		}
		/// <summary>
		/// Covers exactly the four unsigned integer types used by the signed casts' check. char is
		/// excluded even though it is unsigned in storage.
		/// </summary>
		private static bool IsTypeUnsigned(Type type)
		{
			return
				type == typeof(byte)	  ||
				type == typeof(ushort)	||
				type == typeof(uint)	||
				type == typeof(ulong);
		}
		/// <summary>
		/// Every member is static, and the private constructor together with sealed stops any
		/// instance or subclass from being made.
		/// </summary>
		private TypeCaster()
		{ }
	}

	/// <summary>
	/// Thrown by TypeCaster when a source type is not a string or a primitive, or when it has the
	/// wrong signedness. From and To let a handler inspect both types without parsing the message.
	/// </summary>
	public class TypeCastException: Exception
	{
		/// <summary>
		/// The message is built before the constructor body runs, so ConstructMessage must be
		/// static and use only its parameters.
		/// </summary>
		public TypeCastException(Type from, Type to)
			: base(ConstructMessage(from, to, null))
		{
			m_typeFrom	=	from;
			m_typeTo	=	to;
		}
		public TypeCastException(Type from, Type to, string reason)
			: base(ConstructMessage(from, to, reason))
		{
			m_typeFrom	=	from;
			m_typeTo	=	to;
		}
		// Properties
	public Type		From
	{
			get
			{
				return m_typeFrom;
			}
	}
	public Type		To
	{
			get
			{
				return m_typeTo;
			}
	}

		/// <summary>
		/// A null or empty reason chooses the shorter form. Otherwise the reason is appended after
		/// a colon, for example "…type System.Byte to type System.SByte: Cannot convert between
		/// signed and unsigned".
		/// </summary>
		private static string ConstructMessage(Type from, Type to, string reason)
		{
			string s;

			if (null == reason || "" == reason)
			{
				s	=	string.Format
					(
						"Could not convert an instance of type {0} to type {1}",
						from,
						to
					);
			}
			else
			{
				s	=	string.Format
						(
							"Could not convert an instance of type {0} to type {1}: {2}",
							from,
							to,
							reason
						);
			}

			return s;
		}
		/// <summary>
		/// Set only in the constructors and exposed through From and To. Being protected, they are
		/// also readable by subclasses.
		/// </summary>
		protected readonly Type	m_typeFrom;
		protected readonly Type	m_typeTo;	
	}
}
