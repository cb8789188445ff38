/*
 * Keeps named values that are mirrored over OSC. Each variable holds a desired value and a current
 * value, and writes both into one OscMessage at Name.Address: all desired components first, then
 * all current components. Local writes through the DesiredValue and Value setters raise events
 * tagged Local. FromMessage replaces both values from an incoming message and raises Remote events
 * only for the parts that changed. The subclasses other than Variable<T> convert between T and a
 * different or split wire form, each keeping its own ToMessage and FromMessage layouts in the same
 * order.
 */
namespace PridaNix.Transport.Variables
{
	using System;

	using Rug.Osc;
	using SlimMath;
	using Half = SlimMath.Half;

	/// <summary>
	/// Type-independent base that lets code hold, serialize and subscribe to variables without
	/// knowing T; the three events are raised only through the protected On* helpers below.
	/// </summary>
	internal abstract class VariableBase : IVariable
	{
		public VariableName Name			{ get; private set; }
		public bool			Readonly		{ get; private set; }

		public abstract VariableType VariableType { get; }

		public event VariableChangedEvent ValueChanged;
		public event VariableChangedEvent DesiredValueChanged;
		public event VariableChangedEvent Changed;


		protected VariableBase(VariableName name, bool @readonly)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			Name		= name;
			Readonly	= @readonly;
		}

		/// <summary>
		/// Checks the two-argument layout used by single-value variables: index 0 is the desired
		/// value and index 1 the current value, and both must already be the wire type T so the
		/// later unboxing casts cannot fail. A message with one or three arguments throws
		/// SimboxException Argument before any type is checked.
		/// </summary>
		protected void CheckMessage<T>(OscMessage message)
		{
			if (message == null)
			{	throw new ArgumentNullException("message");	}

			if (message.Count != 2)
			{
				throw new SimboxException(SimboxExceptionType.Argument);
			}

			if ((message[0] is T) == false)
			{
				throw new SimboxException(SimboxExceptionType.Cast, "Desired value is of the wrong type.");
			}

			if ((message[1] is T) == false)
			{
				throw new SimboxException(SimboxExceptionType.Cast, "Current value is of the wrong type.");
			}
		}

		/// <summary>
		/// Each On* helper does nothing when no handler is subscribed, so raising with no listeners
		/// is harmless.
		/// </summary>
		protected void OnValueChanged(VariableChangeSource changeSource)
		{
			if (ValueChanged != null)
			{
				ValueChanged(this, changeSource);
			}
		}

		protected void OnDesiredValueChanged(VariableChangeSource changeSource)
		{
			if (DesiredValueChanged != null)
			{
				DesiredValueChanged(this, changeSource);
			}
		}

		protected void OnChanged(VariableChangeSource changeSource)
		{
			if (Changed != null)
			{
				Changed(this, changeSource);
			}
		}

		public abstract void FromMessage(OscMessage message);
		public abstract OscMessage ToMessage();
	}

	internal abstract class VariableBase<T> : VariableBase, IVariable<T>
	{
		/// <summary>
		/// Resolved once in the constructor and never changed afterwards.
		/// </summary>
		private VariableType variableType;
		protected T			 desiredValue;
		protected T			 value;

		public override VariableType VariableType
		{
			get { return this.variableType; }
		}

		/// <summary>
		/// Both setters raise their own event and then Changed, tagged Local, even when the new
		/// value equals the old one; only FromMessage compares values.
		/// </summary>
		public T DesiredValue
		{
			get
			{
				return this.desiredValue;
			}
			set
			{
				this.desiredValue = value;

				OnDesiredValueChanged(VariableChangeSource.Local);
				OnChanged(VariableChangeSource.Local);
			}
		}

		public T Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
				
				OnValueChanged(VariableChangeSource.Local);
				OnChanged(VariableChangeSource.Local);
			}
		}


		public VariableBase(VariableName name, bool @readonly)
			: base (name, @readonly)
		{
			// Any T without a mapping is rejected here, so for example a variable of decimal
			// throws ArgumentException at construction rather than at first use.
			variableType = VariableTypes.GetVariableType(typeof(T));

			if (variableType == VariableType.Unknown)
			{	throw new ArgumentException(String.Format("Type \"{0}\" is not a valid variable type.", typeof(T).ToString()));	}
		}


		/// <summary>
		/// Default decode for types whose wire form equals T. The old values are captured before
		/// the fields are overwritten so CheckForChanges can compare them, and the fields are
		/// written directly rather than through the setters so no Local events fire.
		/// </summary>
		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<T>(message);

			T oldValue			= this.value;
			T oldDesiredValue	= this.desiredValue;

			this.desiredValue	= (T) message[0];
			this.value			= (T) message[1];

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			// Desired comes before current, the same order FromMessage reads.
			return new OscMessage(Name.Address, DesiredValue, Value);
		}


		/// <summary>
		/// Raises ValueChanged and DesiredValueChanged separately, then Changed at most once even
		/// if both differ. A null old value, which only a reference type such as string can have,
		/// always counts as a change; for value types the null test is false and Equals decides.
		/// </summary>
		protected void CheckForChanges(T oldValue, T oldDesiredValue)
		{
			bool changed = false;
			
			if (oldValue == null || oldValue.Equals(this.value) == false)
			{
				OnValueChanged(VariableChangeSource.Remote);
				changed = true;
			}

			if (oldDesiredValue == null || oldDesiredValue.Equals(this.desiredValue) == false)
			{
				OnDesiredValueChanged(VariableChangeSource.Remote);
				changed = true;
			}

			if (changed == true)
			{
				OnChanged(VariableChangeSource.Remote);
			}
		}
	}

	/// <summary>
	/// A variable whose type is itself an OSC argument (float, double, bool, byte, int, long,
	/// string), so the base wire layout carries it unchanged.
	/// </summary>
	internal sealed class Variable<T> : VariableBase<T>
	{
		public Variable(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}
	}

	/// <summary>
	/// Half travels as an int that holds its 16-bit raw bit pattern, not as a float.
	/// </summary>
	internal sealed class Variable_Half : VariableBase<Half>
	{
		public Variable_Half(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<int>(message);

			Half oldValue			= this.value;
			Half oldDesiredValue	= this.desiredValue;

			int d	= (int) message[0];
			int v	= (int) message[1];

			// The cast to ushort keeps only the low 16 bits, so a wire int of 70000 becomes raw
			// value 4464.
			this.desiredValue	= new Half { RawValue = (ushort) d };
			this.value			= new Half { RawValue = (ushort) v };

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (int) DesiredValue.RawValue, (int) Value.RawValue);
		}
	}

	/// <summary>
	/// sbyte travels as an OSC byte, and the casts reinterpret bits rather than convert values.
	/// </summary>
	internal sealed class Variable_Int8 : VariableBase<sbyte>
	{
		public Variable_Int8(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<byte>(message);

			sbyte oldValue			= this.value;
			sbyte oldDesiredValue	= this.desiredValue;

			byte d	= (byte) message[0];
			byte v	= (byte) message[1];

			// A wire byte of 200 becomes -56 here, and ToMessage turns -56 back into 200.
			this.desiredValue	= (sbyte) d;
			this.value			= (sbyte) v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (byte)DesiredValue, (byte)Value);
		}
	}

	/// <summary>
	/// short travels as an OSC int.
	/// </summary>
	internal sealed class Variable_Int16 : VariableBase<short>
	{
		public Variable_Int16(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<int>(message);

			short oldValue			= this.value;
			short oldDesiredValue	= this.desiredValue;

			int d	= (int) message[0];
			int v	= (int) message[1];

			// Values outside the short range are truncated to the low 16 bits, so 40000 becomes
			// -25536.
			this.desiredValue	= (short) d;
			this.value			= (short) v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (int)DesiredValue, (int)Value);
		}
	}

	/// <summary>
	/// ushort travels as an OSC int; a wire value of -1 becomes 65535.
	/// </summary>
	internal sealed class Variable_UInt16 : VariableBase<ushort>
	{
		public Variable_UInt16(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<int>(message);

			ushort oldValue			= this.value;
			ushort oldDesiredValue	= this.desiredValue;

			int d	= (int) message[0];
			int v	= (int) message[1];

			this.desiredValue	= (ushort) d;
			this.value			= (ushort) v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (int)DesiredValue, (int)Value);
		}
	}

	/// <summary>
	/// uint travels as an OSC int with its bits reinterpreted: 3000000000 is sent as -1294967296,
	/// and this cast turns it back into 3000000000.
	/// </summary>
	internal sealed class Variable_UInt32 : VariableBase<uint>
	{
		public Variable_UInt32(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<int>(message);

			uint oldValue			= this.value;
			uint oldDesiredValue	= this.desiredValue;

			int d	= (int) message[0];
			int v	= (int) message[1];

			this.desiredValue	= (uint) d;
			this.value			= (uint) v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (int)DesiredValue, (int)Value);
		}
	}

	/// <summary>
	/// ulong travels as an OSC long with the same bit reinterpretation, so values above
	/// long.MaxValue appear negative on the wire and still round-trip.
	/// </summary>
	internal sealed class Variable_UInt64 : VariableBase<ulong>
	{
		public Variable_UInt64(VariableName name, bool @readonly)
			: base(name, @readonly)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<long>(message);

			ulong oldValue			= this.value;
			ulong oldDesiredValue	= this.desiredValue;

			long d	= (long) message[0];
			long v	= (long) message[1];

			this.desiredValue	= (ulong) d;
			this.value			= (ulong) v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, (long)DesiredValue, (long)Value);
		}
	}

	/// <summary>
	/// Base for types split into several wire arguments; count is the number of arguments per
	/// value, so each message carries count × 2.
	/// </summary>
	internal abstract class VariableMultiBase<T> : VariableBase<T>
	{
		private int count;

		public VariableMultiBase(VariableName name, bool @readonly, int count)
			: base(name, @readonly)
		{
			this.count = count;
		}

		/// <summary>
		/// This hides rather than overrides the base check, so it is used only where the call is
		/// compiled against this class, as in each subclass's own FromMessage.
		/// </summary>
		protected new void CheckMessage<V>(OscMessage message)
		{
			if (message == null)
			{	throw new ArgumentNullException("message");	}

			// For example Variable_Vector3 uses count 3 and needs exactly 6 arguments.
			if (message.Count != count * 2)
			{
				throw new SimboxException(SimboxExceptionType.Argument, String.Format("Message had {0} arguments when {1} arguments were expected.", message.Count, count * 2));
			}

			int index = 0;

			// The first count arguments are the desired components; the loop below checks the next
			// count as the current components.
			for (int i = 0; i < count; i++)
			{
				if ((message[index++] is V) == false)
				{
					throw new SimboxException(SimboxExceptionType.Cast, "Desired value is of the wrong type.");
				}
			}

			for (int i = 0; i < count; i++)
			{
				if ((message[index++] is V) == false)
				{
					throw new SimboxException(SimboxExceptionType.Cast, "Current value is of the wrong type.");
				}
			}
		}
	}

	internal sealed class Variable_Vector2 : VariableMultiBase<Vector2>
	{
		public Variable_Vector2(VariableName name, bool @readonly)
			: base(name, @readonly, 2)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<float>(message);

			Vector2 oldValue		= this.value;
			Vector2 oldDesiredValue	= this.desiredValue;

			int index = 0;

			// C# evaluates arguments left to right, so index++ reads desired X and Y from 0 and 1,
			// then current X and Y from 2 and 3.
			Vector2 d = new Vector2((float) message[index++], (float) message[index++]);
			Vector2 v = new Vector2((float) message[index++], (float) message[index++]);

			this.desiredValue	= d;
			this.value			= v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, DesiredValue.X, DesiredValue.Y, Value.X, Value.Y);
		}
	}

	internal sealed class Variable_Vector3 : VariableMultiBase<Vector3>
	{
		public Variable_Vector3(VariableName name, bool @readonly)
			: base(name, @readonly, 3)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<float>(message);

			Vector3 oldValue		= this.value;
			Vector3 oldDesiredValue	= this.desiredValue;

			int index = 0;

			// Desired components come from indexes 0 to 2 and current components from 3 to 5, in
			// X, Y, Z order.
			Vector3 d = new Vector3((float) message[index++], (float) message[index++], (float) message[index++]);
			Vector3 v = new Vector3((float) message[index++], (float) message[index++], (float) message[index++]);
			
			this.desiredValue	= d;
			this.value			= v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, DesiredValue.X, DesiredValue.Y, DesiredValue.Z, Value.X, Value.Y, Value.Z);
		}
	}

	internal sealed class Variable_BoundingBox : VariableMultiBase<BoundingBox>
	{
		public Variable_BoundingBox(VariableName name, bool @readonly)
			: base(name, @readonly, 6)
		{
		}



		public override void FromMessage(OscMessage message)
		{
			this.CheckMessage<float>(message);

			BoundingBox oldValue		= this.value;
			BoundingBox oldDesiredValue	= this.desiredValue;

			int index = 0;

			// Desired uses indexes 0 to 5 and current uses 6 to 11; ToMessage writes each box as
			// Minimum X, Y, Z and then Maximum X, Y, Z.
			BoundingBox d = new BoundingBox((float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++]);
			BoundingBox v = new BoundingBox((float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++], (float) message[index++]);
			
			this.desiredValue	= d;
			this.value			= v;

			CheckForChanges(oldValue, oldDesiredValue);
		}

		public override OscMessage ToMessage()
		{
			return new OscMessage(Name.Address, DesiredValue.Minimum.X, DesiredValue.Minimum.Y, DesiredValue.Minimum.Z, DesiredValue.Maximum.X, DesiredValue.Maximum.Y, DesiredValue.Maximum.Z, Value.Minimum.X, Value.Minimum.Y, Value.Minimum.Z, Value.Maximum.X, Value.Maximum.Y, Value.Maximum.Z);
		}
	}
}
