/*
 * Maps CLR types to VariableType values and back, and gives marshaled sizes. The constructor of
 * VariableBase<T> relies on GetVariableType to reject unsupported T. Both tables list the same
 * sixteen pairs, so GetType(GetVariableType(t)) returns t for every supported t.
 */
namespace PridaNix.Transport.Variables
{
	using System;

	public static class VariableTypes
	{
		/// <summary>
		/// obj must be non-null, since GetType is called on it. The runtime type decides the
		/// result, so a boxed int gives Int32.
		/// </summary>
		public static VariableType GetVariableType(object obj)
		{
			return GetVariableType(obj.GetType());
		}

		/// <summary>
		/// Types are matched exactly, so derived types and nullable forms such as int? fall through
		/// to Unknown.
		/// </summary>
		public static VariableType GetVariableType(Type type)
		{
			if (type == typeof(Single))
			{
				return VariableType.Float;
			}
			else if (type == typeof(SlimMath.Half))
			{
				return VariableType.Half;
			}
			else if (type == typeof(Double))
			{
				return VariableType.Double;
			}
			else if (type == typeof(SByte))
			{
				return VariableType.Int8;
			}
			else if (type == typeof(Byte))
			{
				return VariableType.UInt8;
			}
			else if (type == typeof(Int16))
			{
				return VariableType.Int16;
			}
			else if (type == typeof(UInt16))
			{
				return VariableType.UInt16;
			}
			else if (type == typeof(Int32))
			{
				return VariableType.Int32;
			}
			else if (type == typeof(UInt32))
			{
				return VariableType.UInt32;
			}
			else if (type == typeof(Int64))
			{
				return VariableType.Int64;
			}
			else if (type == typeof(UInt64))
			{
				return VariableType.UInt64;
			}
			else if (type == typeof(Boolean))
			{
				return VariableType.Bool;
			}
			else if (type == typeof(String))
			{
				return VariableType.String;
			}
			else if (type == typeof(SlimMath.Vector2))
			{
				return VariableType.Vector2;
			}
			else if (type == typeof(SlimMath.Vector3))
			{
				return VariableType.Vector3;
			}
			else if (type == typeof(SlimMath.BoundingBox))
			{
				return VariableType.BoundingBox;
			}

			// An unsupported type returns Unknown rather than throwing, so callers must test for
			// it.
			return VariableType.Unknown;
		}

		/// <summary>
		/// Reverse mapping: Unknown and any value not listed throw SimboxException General.
		/// </summary>
		public static Type GetType(VariableType type)
		{
			if (type == VariableType.Float)
			{
				return typeof(Single);
			}
			else if (type == VariableType.Half)
			{
				return typeof(SlimMath.Half);
			}
			else if (type == VariableType.Double)
			{
				return typeof(Double);
			}
			else if (type == VariableType.Int8)
			{
				return typeof(SByte);
			}
			else if (type == VariableType.UInt8)
			{
				return typeof(Byte);
			}
			else if (type == VariableType.Int16)
			{
				return typeof(Int16);
			}
			else if (type == VariableType.UInt16)
			{
				return typeof(UInt16);
			}
			else if (type == VariableType.Int32)
			{
				return typeof(Int32);
			}
			else if (type == VariableType.UInt32)
			{
				return typeof(UInt32);
			}
			else if (type == VariableType.Int64)
			{
				return typeof(Int64);
			}
			else if (type == VariableType.UInt64)
			{
				return typeof(UInt64);
			}
			else if (type == VariableType.Bool)
			{
				return typeof(Boolean);
			}
			else if (type == VariableType.String)
			{
				return typeof(String);
			}
			else if (type == VariableType.Vector2)
			{
				return typeof(SlimMath.Vector2);
			}
			else if (type == VariableType.Vector3)
			{
				return typeof(SlimMath.Vector3);
			}
			else if (type == VariableType.BoundingBox)
			{
				return typeof(SlimMath.BoundingBox);
			}

			throw new SimboxException(SimboxExceptionType.General, "Invalid variable type.");
		}

		/// <summary>
		/// Marshal.SizeOf gives the unmanaged size, which can differ from the managed one; for
		/// example bool reports 4. Call CanGetSizeOf first, because string has no fixed size and
		/// Unknown throws inside GetType.
		/// </summary>
		public static int SizeOf(VariableType type)
		{
			return System.Runtime.InteropServices.Marshal.SizeOf(GetType(type));
		}

		public static bool CanGetSizeOf(VariableType type)
		{
			// Only String and Unknown are excluded.
			return type != VariableType.String && type != VariableType.Unknown;
		}
	}
}
