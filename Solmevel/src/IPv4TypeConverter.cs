/*
 * Converts IPv4 values to and from strings and the four 32- and 64-bit integer types through the
 * TypeConverter protocol. The Can methods accept the same five type codes that ConvertFrom and
 * ConvertTo handle. Integers pass through a single UInt32, strings go through IPv4.TryParse, and
 * anything else is left to the base TypeConverter.
 */
using System;
using System.ComponentModel;

namespace Solmevel
{
	/// <summary>
	/// IPv4TypeConverter
	/// 类型转换器。
	///
	/// 相应具体参见 System.ComponentModel.TypeConverter。
	/// </summary>
	public class IPv4TypeConverter : TypeConverter
	{
		public override bool CanConvertFrom( ITypeDescriptorContext context,
			Type sourceType )
		{
			// Type.GetTypeCode gives an enum's underlying code, so an enum type backed by Int32
			// also reports as convertible.
			switch ( Type.GetTypeCode( sourceType ) )
			{
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.String:
				{
					return true;
				}
				default:
				{
					return false;
				}
			}
		}

		public override object ConvertFrom( ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, Object value )
		{
			// A null value, or a value of an unlisted type, falls through to base.ConvertFrom,
			// which throws NotSupportedException.
			if ( null != value )
			{
				switch ( Type.GetTypeCode( value.GetType() ) )
				{
					case TypeCode.Int32:
					case TypeCode.UInt32:
					case TypeCode.Int64:
					case TypeCode.UInt64:
					{
						// An Int32 is taken bit for bit, as ConvertTo gives it, so a negative one
						// round-trips. Convert.ToUInt32 throws OverflowException for other negative
						// values or one above UInt32.MaxValue. GetBytes uses machine byte order, so
						// on little-endian Windows 0x0100007F gives bytes 7F 00 00 01.
						Byte[] bs = BitConverter.GetBytes( value is Int32 ? unchecked( (UInt32)(Int32)value ) : Convert.ToUInt32( value ) );
						return new IPv4( bs, true );
					}
					case TypeCode.String:
					{
						IPv4 result;
						if ( IPv4.TryParse( value as String, out result ) )
						{
							return result;
						}
						// A string that fails to parse yields null rather than an exception, so
						// callers must check the result.
						return null;
					}
					default:
					{
						break;
					}
				}
			}

			return base.ConvertFrom( context, culture, value );
		}

		public override bool CanConvertTo( ITypeDescriptorContext context,
			Type destinationType )
		{
			switch ( Type.GetTypeCode( destinationType ) )
			{
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.String:
				{
					return true;
				}
				default:
				{
					return false;
				}
			}
		}

		public override object ConvertTo( ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, Object value,
			Type destinationType )
		{
			if ( ( null != value ) && ( value is IPv4 ) )
			{
				IPv4 address = (IPv4)value;
				switch ( Type.GetTypeCode( destinationType ) )
				{
					case TypeCode.UInt32:
					{
						return address.ToUInt32();
					}
					case TypeCode.UInt64:
					{
						// Widening to UInt64 or Int64 keeps the value unchanged, so 0xFFFFFFFF
						// becomes 4294967295.
						return (UInt64)( address.ToUInt32() );
					}
					case TypeCode.Int32:
					{
						// In an unchecked context, values above Int32.MaxValue wrap to negative
						// numbers (0xFFFFFFFF gives -1), and ConvertFrom's Int32 branch turns them
						// back into the same bits.
						return (Int32)( address.ToUInt32() );
					}
					case TypeCode.Int64:
					{
						return (Int64)( address.ToUInt32() );
					}
					case TypeCode.String:
					{
						return address.ToString();
					}
					default:
					{
						break;
					}
				}
			}

			// Values that are not IPv4, and destination types not listed above, go to the base
			// converter.
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
