using System;
using System.Collections;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Common.Utils;

namespace Common.Actionscript
{
	// A script object (or class object) held by its atom. Members are reached by name through the Player, directly or
	// through dynamic; names given as enum values cross by their [Description], else their name.
	public class Obj : DynamicObject, IDisposable, IEquatable<Obj>
	{
		public Obj(IntPtr atom)
		{
			this.atom = new Atom(atom);
		}

		~Obj()
		{
			Dispose(false);
		}

		public Atom atom { get; protected set; }

		public string asClassName
		{
			get { return Player.GetObjectClass(atom.atom).Result; }
		}

		public static Obj Wrap(Atom atom)
		{
			return new Obj(atom != null ? atom.atom : Atom.GetNull().atom);
		}

		public static Obj WrapClass(string className)
		{
			return new Obj(Player.GetClassObject(className).Result);
		}

		public static Obj Create(string className, params object[] constructorArgs)
		{
			return new Obj(Player.CreateObject(className, constructorArgs ?? new object[0]).Result);
		}

		public bool IsNull()
		{
			return atom == null || atom.IsNullOrUndefined();
		}

		// True when the object's class, without its package, is the name of asType.
		public bool IsASType(Enum asType)
		{
			var className = asClassName ?? "";
			var index = Math.Max(className.LastIndexOf(':'), className.LastIndexOf('.'));
			return className.Substring(index + 1) == asType.StringValue();
		}

		public Atom GetProperty(Enum name)
		{
			return GetProperty(name.StringValue());
		}

		public Atom GetProperty(string name)
		{
			return new Atom(Player.GetProperty(atom.atom, name).Result);
		}

		public void SetProperty(Enum name, object value)
		{
			SetProperty(name.StringValue(), value);
		}

		public void SetProperty(string name, object value)
		{
			Player.SetProperty(atom.atom, name, Atom.FromObject(value).atom).Wait();
		}

		public Atom CallMethod(Enum name, params object[] args)
		{
			return CallMethod(name.StringValue(), args);
		}

		public Atom CallMethod(string name, params object[] args)
		{
			return new Atom(Player.InvokeMethod(atom.atom, name, args ?? new object[] { null }).Result);
		}

		public Atom this[string name]
		{
			get { return GetProperty(name); }
			set { SetProperty(name, value); }
		}

		public void EnumerateProperties(Player.PropertyEnumerationCallback callback)
		{
			Player.EnumerateProperties(atom.atom, callback).Wait();
		}

		#region Dynamic
		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			using (var value = GetProperty(binder.Name))
			{
				result = value.GetObject();
			}
			return true;
		}

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			SetProperty(binder.Name, value);
			return true;
		}

		public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
		{
			using (var value = CallMethod(binder.Name, args))
			{
				result = value.GetObject();
			}
			return true;
		}

		public override bool TryConvert(ConvertBinder binder, out object result)
		{
			result = binder.Type.IsAssignableFrom(typeof(Obj)) ? this : null;
			return result != null;
		}
		#endregion

		#region Data contracts
		// A plain data class marked [DataContract]; its [DataMember]s are copied to and from a script object by name.
		[DataContract]
		public class Contract
		{
		}

		public T MarshalData<T>() where T : Contract
		{
			return (T)MarshalTo(typeof(T));
		}

		public static Obj MarshalData(Contract data)
		{
			return MarshalFrom(data);
		}

		static MemberInfo[] DataMembers(Type type)
		{
			return type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.Where(m => (m is FieldInfo || m is PropertyInfo) && m.GetCustomAttribute<DataMemberAttribute>() != null).ToArray();
		}

		static Type MemberType(MemberInfo m)
		{
			return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType;
		}

		static string MemberName(MemberInfo m)
		{
			var name = m.GetCustomAttribute<DataMemberAttribute>().Name;
			return string.IsNullOrEmpty(name) ? m.Name : name;
		}

		object MarshalTo(Type type)
		{
			var result = Activator.CreateInstance(type, true);
			foreach (var member in DataMembers(type))
			{
				var memberType = MemberType(member);
				object value;
				using (var atom = GetProperty(MemberName(member)))
				{
					if (atom.IsNullOrUndefined())
						value = null;
					else if (memberType.GetCustomAttribute<DataContractAttribute>() != null)
						using (var child = (Obj)atom) value = child.MarshalTo(memberType);
					else
						value = Convert.ChangeType(atom.GetObject(), memberType);
				}
				if (member is FieldInfo) ((FieldInfo)member).SetValue(result, value);
				else ((PropertyInfo)member).SetValue(result, value);
			}
			return result;
		}

		static Obj MarshalFrom(object data)
		{
			var result = Create("Object");
			foreach (var member in DataMembers(data.GetType()))
			{
				var value = member is FieldInfo ? ((FieldInfo)member).GetValue(data) : ((PropertyInfo)member).GetValue(data);
				if (value != null && value.GetType().GetCustomAttribute<DataContractAttribute>() != null)
					value = MarshalFrom(value);
				result.SetProperty(MemberName(member), value);
			}
			return result;
		}
		#endregion

		#region Identity
		public override bool Equals(object other)
		{
			return Equals(other as Obj);
		}

		public bool Equals(Obj other)
		{
			return !ReferenceEquals(other, null) && other.atom != null && atom != null && other.atom.atom == atom.atom;
		}

		public override int GetHashCode()
		{
			return atom != null ? atom.atom.GetHashCode() : 0;
		}

		public static bool operator ==(Obj lhs, Obj rhs)
		{
			return ReferenceEquals(lhs, rhs) || (!ReferenceEquals(lhs, null) && lhs.Equals(rhs));
		}

		public static bool operator !=(Obj lhs, Obj rhs)
		{
			return !(lhs == rhs);
		}
		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!mDisposed)
			{
				mDisposed = true;
				if (disposing)
				{
					DoDispose();
				}
			}
		}

		protected virtual void DoDispose()
		{
			if (atom != null)
			{
				atom.Dispose();
			}
		}

		bool mDisposed;
	}
}
