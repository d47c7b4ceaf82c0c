/*
 * Part of the stand-in for the absent script engine: the built-in script classes that the managed parts
 * use (Object, Array, Error, events, geometry, ByteArray, Timer, BitmapData, ArrayCollection and the
 * DotNetCallback bridge). Each does the real work on its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MuseHost.Engine
{
	public class ASObject
	{
		internal readonly Dictionary<string, object> dynamicProperties = new Dictionary<string, object>();
		readonly Dictionary<string, FunctionObject> mBoundMethods = new Dictionary<string, FunctionObject>();

		internal virtual bool isSealed { get { return false; } }
		internal virtual string className { get { return Runtime.QualifiedName(GetType()); } }
		internal virtual object GetSpecial(string key) { return Runtime.NotFound; }
		internal virtual bool SetSpecial(string key, object value) { return false; }
		internal virtual bool DeleteSpecial(string key) { return false; }
		internal virtual List<string> EnumerableNames() { return dynamicProperties.Keys.ToList(); }
		internal virtual void PropertyChanged(string key, object oldValue, object newValue) { }

		// A method read as a value is the same function object each time.
		internal FunctionObject BoundMethod(string name, Func<object, object[], object> impl)
		{
			FunctionObject fn;
			if (!mBoundMethods.TryGetValue(name, out fn)) mBoundMethods[name] = fn = new FunctionObject(name, impl);
			return fn;
		}

		public bool hasOwnProperty(object name)
		{
			var flags = Runtime.GetPropertyFlags(this, name);
			return (flags & Runtime.PropertyFlags.Gettable) != 0;
		}

		public virtual string toString()
		{
			var name = className;
			return "[object " + name.Substring(name.LastIndexOf(':') + 1) + "]";
		}
	}

	[ScriptClass("Object")]
	public class PlainObject : ASObject { }

	// A class object: its script members are the C# class's public static members.
	public class ClassObject : ASObject
	{
		public ClassObject(Type type) { Type = type; }
		internal readonly Type Type;
		internal override string className { get { return Runtime.QualifiedName(Type); } }

		internal object Construct(object[] args)
		{
			var ctors = Type.GetConstructors();
			var ctor = ctors.FirstOrDefault(c => c.GetParameters().Length == args.Length && !IsParams(c))
				?? ctors.FirstOrDefault(IsParams)
				?? ctors.FirstOrDefault(c => c.GetParameters().Length >= args.Length && c.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue));
			if (ctor == null) throw new ScriptException(new ErrorObject("ArgumentError", string.Format("{0} takes no {1} arguments", className, args.Length)));
			var ps = ctor.GetParameters();
			var values = IsParams(ctor)
				? new object[] { args }
				: ps.Select((p, i) => i < args.Length ? Runtime.Coerce(args[i], p.ParameterType) : p.DefaultValue).ToArray();
			try { return ctor.Invoke(values); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
		}

		static bool IsParams(System.Reflection.ConstructorInfo c)
		{
			var ps = c.GetParameters();
			return ps.Length == 1 && ps[0].ParameterType == typeof(object[]);
		}

		public override string toString() { return "[class " + className.Substring(className.LastIndexOf(':') + 1) + "]"; }
	}

	[ScriptClass("Function")]
	public class FunctionObject : ASObject
	{
		public FunctionObject(string name, Func<object, object[], object> impl) { mName = name; mImpl = impl; }
		readonly string mName;
		readonly Func<object, object[], object> mImpl;

		internal object Call(object thisObject, object[] args) { return mImpl(thisObject, args); }

		public object call(object thisArg, params object[] args) { return Call(thisArg, args); }
		public object apply(object thisArg, object argArray)
		{
			var array = argArray as ArrayObject;
			return Call(thisArg, array != null ? array.items.ToArray() : new object[0]);
		}
		public int length { get { return 0; } }
		public override string toString() { return "function " + mName + "() {}"; }
	}

	[ScriptClass("Error")]
	public class ErrorObject : ASObject
	{
		public ErrorObject(object message = null, object id = null) : this("Error", message == null || message is Undefined ? "" : Runtime.ToStringValue(message)) { }
		internal ErrorObject(string name, string message)
		{
			this.name = name;
			this.message = message;
			stackTrace = name + ": " + message + "\n" + Environment.StackTrace;
		}
		public string name { get; set; }
		public string message { get; set; }
		internal string stackTrace;
		public string getStackTrace() { return stackTrace; }
		public override string toString() { return string.IsNullOrEmpty(message) ? name : name + ": " + message; }
	}

	[ScriptClass("Array")]
	public class ArrayObject : ASObject
	{
		public ArrayObject(params object[] args)
		{
			if (args.Length == 1 && args[0] is int) items.AddRange(Enumerable.Repeat<object>(Undefined.Value, (int)args[0]));
			else items.AddRange(args);
		}
		internal ArrayObject(IEnumerable<object> values) { items.AddRange(values); }
		internal readonly List<object> items = new List<object>();

		static bool IsIndex(string key, out int index) { return int.TryParse(key, out index) && index >= 0 && index.ToString() == key; }

		internal override object GetSpecial(string key)
		{
			int i;
			if (!IsIndex(key, out i)) return Runtime.NotFound;
			return i < items.Count ? items[i] : Undefined.Value;
		}

		internal override bool SetSpecial(string key, object value)
		{
			int i;
			if (!IsIndex(key, out i)) return false;
			while (items.Count <= i) items.Add(Undefined.Value);
			items[i] = value;
			return true;
		}

		internal override bool DeleteSpecial(string key)
		{
			int i;
			if (!IsIndex(key, out i) || i >= items.Count) return false;
			items[i] = Undefined.Value;
			return true;
		}

		internal override List<string> EnumerableNames()
		{
			return Enumerable.Range(0, items.Count).Select(i => i.ToString()).Concat(base.EnumerableNames()).ToList();
		}

		public int length
		{
			get { return items.Count; }
			set
			{
				if (value < items.Count) items.RemoveRange(value, items.Count - value);
				while (items.Count < value) items.Add(Undefined.Value);
			}
		}

		public int push(params object[] values) { items.AddRange(values); return items.Count; }
		public object pop()
		{
			if (items.Count == 0) return Undefined.Value;
			var last = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			return last;
		}
		public int indexOf(object value, int fromIndex = 0)
		{
			for (int i = Math.Max(0, fromIndex); i < items.Count; i++)
				if (StrictEquals(items[i], value)) return i;
			return -1;
		}
		public string join(object separator = null)
		{
			var sep = separator == null || separator is Undefined ? "," : Runtime.ToStringValue(separator);
			return string.Join(sep, items.Select(v => v == null || v is Undefined ? "" : Runtime.ToStringValue(v)));
		}
		public override string toString() { return join(); }

		// === : numbers by value, everything else by identity or value.
		internal static bool StrictEquals(object a, object b)
		{
			if ((a is int || a is double) && (b is int || b is double)) return Runtime.ToNumber(a) == Runtime.ToNumber(b);
			return a is ASObject || b is ASObject ? ReferenceEquals(a, b) : Equals(a, b);
		}
	}

	[ScriptClass("flash.events::Event")]
	public class EventObject : ASObject
	{
		public EventObject(string type, bool bubbles = false, bool cancelable = false) { this.type = type; this.bubbles = bubbles; this.cancelable = cancelable; }
		public string type { get; private set; }
		public bool bubbles { get; private set; }
		public bool cancelable { get; private set; }
		public object target { get; internal set; }
		public object currentTarget { get; internal set; }
		public override string toString() { return string.Format("[Event type=\"{0}\"]", type); }
	}

	[ScriptClass("flash.events::TimerEvent")]
	public class TimerEventObject : EventObject
	{
		public TimerEventObject(string type, bool bubbles = false, bool cancelable = false) : base(type, bubbles, cancelable) { }
	}

	[ScriptClass("mx.events::PropertyChangeEvent")]
	public class PropertyChangeEventObject : EventObject
	{
		public PropertyChangeEventObject(string type, bool bubbles = false, bool cancelable = false, string kind = null, object property = null, object oldValue = null, object newValue = null, object source = null)
			: base(type, bubbles, cancelable)
		{
			this.kind = kind; this.property = property; this.oldValue = oldValue; this.newValue = newValue; this.source = source;
		}
		public string kind { get; set; }
		public object property { get; set; }
		public object oldValue { get; set; }
		public object newValue { get; set; }
		public object source { get; set; }
		public const string PROPERTY_CHANGE = "propertyChange";
	}

	[ScriptClass("mx.events::CollectionEvent")]
	public class CollectionEventObject : EventObject
	{
		public CollectionEventObject(string type, bool bubbles = false, bool cancelable = false, string kind = null, int location = -1, int oldLocation = -1, object items = null)
			: base(type, bubbles, cancelable)
		{
			this.kind = kind; this.location = location; this.oldLocation = oldLocation; this.items = items as ArrayObject ?? new ArrayObject();
		}
		public string kind { get; set; }
		public int location { get; set; }
		public int oldLocation { get; set; }
		public ArrayObject items { get; set; }
		public const string COLLECTION_CHANGE = "collectionChange";
	}

	[ScriptClass("flash.events::EventDispatcher")]
	public class EventDispatcher : ASObject
	{
		readonly Dictionary<string, List<object>> mListeners = new Dictionary<string, List<object>>();

		public void addEventListener(string type, object listener, bool useCapture = false, int priority = 0, bool useWeakReference = false)
		{
			List<object> list;
			if (!mListeners.TryGetValue(type, out list)) mListeners[type] = list = new List<object>();
			if (!list.Contains(listener)) list.Add(listener);
		}

		public void removeEventListener(string type, object listener, bool useCapture = false)
		{
			List<object> list;
			if (mListeners.TryGetValue(type, out list)) list.Remove(listener);
		}

		public bool hasEventListener(string type)
		{
			List<object> list;
			return mListeners.TryGetValue(type, out list) && list.Count > 0;
		}

		public bool dispatchEvent(EventObject evt)
		{
			List<object> list;
			evt.target = evt.currentTarget = this;
			if (mListeners.TryGetValue(evt.type, out list))
				foreach (var listener in list.ToArray())
				{
					var fn = listener as FunctionObject;
					if (fn == null) throw new ScriptException(new ErrorObject("TypeError", "listener is not a function"));
					fn.Call(null, new object[] { evt });
				}
			return true;
		}

		// Setting a property of a model object tells its listeners.
		internal override void PropertyChanged(string key, object oldValue, object newValue)
		{
			if (!ArrayObject.StrictEquals(oldValue, newValue) && hasEventListener(PropertyChangeEventObject.PROPERTY_CHANGE))
				dispatchEvent(new PropertyChangeEventObject(PropertyChangeEventObject.PROPERTY_CHANGE, false, false, "update", key, oldValue, newValue, this));
		}
	}

	[ScriptClass("mx.collections::ArrayCollection")]
	public class ArrayCollection : EventDispatcher
	{
		public ArrayCollection(ArrayObject source = null) { this.source = source ?? new ArrayObject(); }
		public ArrayObject source { get; set; }
		public int length { get { return source.items.Count; } }

		internal override object GetSpecial(string key) { return source.GetSpecial(key); }
		internal override List<string> EnumerableNames() { return source.EnumerableNames(); }

		public object getItemAt(int index)
		{
			if (index < 0 || index >= length) throw new ScriptException(new ErrorObject("RangeError", "index " + index + " out of bounds"));
			return source.items[index];
		}
		public int getItemIndex(object item) { return source.indexOf(item); }
		public bool contains(object item) { return getItemIndex(item) >= 0; }
		public void addItem(object item) { addItemAt(item, length); }
		public virtual void addItemAt(object item, int index)
		{
			if (index < 0 || index > length) throw new ScriptException(new ErrorObject("RangeError", "index " + index + " out of bounds"));
			source.items.Insert(index, item);
			Changed("add", index, item);
		}
		public virtual object removeItemAt(int index)
		{
			var item = getItemAt(index);
			source.items.RemoveAt(index);
			Changed("remove", index, item);
			return item;
		}
		public object setItemAt(object item, int index)
		{
			var old = getItemAt(index);
			source.items[index] = item;
			Changed("replace", index, item);
			return old;
		}
		public void removeAll()
		{
			source.items.Clear();
			Changed("reset", -1, null);
		}
		public ArrayObject toArray() { return new ArrayObject(source.items); }

		void Changed(string kind, int location, object item)
		{
			dispatchEvent(new CollectionEventObject(CollectionEventObject.COLLECTION_CHANGE, false, false, kind, location, -1, item != null ? new ArrayObject(item) : null));
		}
	}

	[ScriptClass("flash.geom::Point")]
	public class PointObject : ASObject
	{
		public PointObject(double x = 0, double y = 0) { this.x = x; this.y = y; }
		internal override bool isSealed { get { return true; } }
		public double x { get; set; }
		public double y { get; set; }
		public override string toString() { return string.Format("(x={0}, y={1})", Runtime.ToStringValue(x), Runtime.ToStringValue(y)); }
	}

	[ScriptClass("flash.geom::Rectangle")]
	public class RectangleObject : ASObject
	{
		public RectangleObject(double x = 0, double y = 0, double width = 0, double height = 0) { this.x = x; this.y = y; this.width = width; this.height = height; }
		internal override bool isSealed { get { return true; } }
		public double x { get; set; }
		public double y { get; set; }
		public double width { get; set; }
		public double height { get; set; }
		public double left { get { return x; } set { width += x - value; x = value; } }
		public double top { get { return y; } set { height += y - value; y = value; } }
		public double right { get { return x + width; } set { width = value - x; } }
		public double bottom { get { return y + height; } set { height = value - y; } }
		public PointObject topLeft { get { return new PointObject(x, y); } }
		public PointObject bottomRight { get { return new PointObject(right, bottom); } }
		public void inflate(double dx, double dy) { x -= dx; width += 2 * dx; y -= dy; height += 2 * dy; }
		public bool containsPoint(PointObject p) { return p.x >= x && p.x < right && p.y >= y && p.y < bottom; }
		public override string toString() { return string.Format("(x={0}, y={1}, w={2}, h={3})", Runtime.ToStringValue(x), Runtime.ToStringValue(y), Runtime.ToStringValue(width), Runtime.ToStringValue(height)); }
	}

	[ScriptClass("flash.utils::ByteArray")]
	public class ByteArrayObject : ASObject
	{
		public ByteArrayObject() { }
		public ByteArrayObject(byte[] bytes) { data.AddRange(bytes); }
		public readonly List<byte> data = new List<byte>();
		internal override bool isSealed { get { return true; } }
		public int length { get { return data.Count; } set { if (value < data.Count) data.RemoveRange(value, data.Count - value); while (data.Count < value) data.Add(0); } }
		public int position { get; set; }
		public int bytesAvailable { get { return Math.Max(0, data.Count - position); } }
		public string endian { get; set; } = "bigEndian";
		public int objectEncoding { get; set; } = 3;
		public void writeUTFBytes(string value) { writeBytes(Encoding.UTF8.GetBytes(value ?? "")); }
		public string readUTFBytes(int count)
		{
			var bytes = data.Skip(position).Take(count).ToArray();
			position += bytes.Length;
			return Encoding.UTF8.GetString(bytes);
		}
		public void writeUnsignedInt(double value)
		{
			var v = (uint)(long)value;
			var bytes = BitConverter.GetBytes(v);
			if (endian == "bigEndian") Array.Reverse(bytes);
			writeBytes(bytes);
		}
		internal void writeBytes(byte[] bytes)
		{
			for (int i = 0; i < bytes.Length; i++)
			{
				if (position < data.Count) data[position] = bytes[i]; else data.Add(bytes[i]);
				position++;
			}
		}
		public override string toString() { return Encoding.UTF8.GetString(data.ToArray()); }
	}

	[ScriptClass("flash.display::BitmapData")]
	public class BitmapDataObject : ASObject
	{
		public BitmapDataObject(int width, int height, bool transparent = true, double fillColor = 0xFFFFFFFF)
		{
			this.width = width; this.height = height; this.transparent = transparent;
			mPixels = Enumerable.Repeat((uint)fillColor, width * height).ToArray();
		}
		uint[] mPixels;
		public int width { get; private set; }
		public int height { get; private set; }
		public bool transparent { get; private set; }
		public RectangleObject rect { get { return new RectangleObject(0, 0, width, height); } }
		public double getPixel32(int x, int y) { return x >= 0 && y >= 0 && x < width && y < height ? mPixels[y * width + x] : 0; }
		public void setPixel32(int x, int y, double color) { if (x >= 0 && y >= 0 && x < width && y < height) mPixels[y * width + x] = (uint)(long)color; }
		public ByteArrayObject getPixels(RectangleObject r)
		{
			var result = new ByteArrayObject();
			for (int y = (int)r.y; y < (int)r.bottom; y++)
				for (int x = (int)r.x; x < (int)r.right; x++)
					result.writeUnsignedInt(getPixel32(x, y));
			result.position = 0;
			return result;
		}
		public void setPixels(RectangleObject r, ByteArrayObject input)
		{
			for (int y = (int)r.y; y < (int)r.bottom; y++)
				for (int x = (int)r.x; x < (int)r.right && input.bytesAvailable >= 4; x++)
				{
					var b = input.data.Skip(input.position).Take(4).ToArray();
					input.position += 4;
					if (input.endian == "bigEndian") Array.Reverse(b);
					setPixel32(x, y, BitConverter.ToUInt32(b, 0));
				}
		}
		public void dispose() { mPixels = new uint[0]; width = height = 0; }
	}

	// Fired from the host's idle pump.
	[ScriptClass("flash.utils::Timer")]
	public class TimerObject : EventDispatcher
	{
		public TimerObject(double delay, int repeatCount = 0) { this.delay = delay; this.repeatCount = repeatCount; }
		public double delay { get; set; }
		public int repeatCount { get; set; }
		public int currentCount { get; private set; }
		public bool running { get; private set; }
		DateTime mNext;

		public void start() { if (!running) { running = true; mNext = DateTime.UtcNow.AddMilliseconds(delay); lock (sRunning) sRunning.Add(this); } }
		public void stop() { running = false; lock (sRunning) sRunning.Remove(this); }
		public void reset() { stop(); currentCount = 0; }

		static readonly List<TimerObject> sRunning = new List<TimerObject>();

		internal static void Tick()
		{
			TimerObject[] due;
			lock (sRunning) due = sRunning.Where(t => DateTime.UtcNow >= t.mNext).ToArray();
			foreach (var t in due)
			{
				t.currentCount++;
				t.mNext = DateTime.UtcNow.AddMilliseconds(t.delay);
				t.dispatchEvent(new TimerEventObject("timer"));
				if (t.repeatCount > 0 && t.currentCount >= t.repeatCount)
				{
					t.stop();
					t.dispatchEvent(new TimerEventObject("timerComplete"));
				}
			}
		}
	}

	[ScriptClass("com.adobe.common.utils::AssertBase")]
	public class AssertBase : ASObject
	{
		public static string getErrorStack(object error, int numFrames, bool compress)
		{
			var e = error as ErrorObject;
			var lines = (e != null ? e.stackTrace : Runtime.ToStringValue(error)).Split('\n').Take(Math.Max(1, numFrames) + 1);
			return string.Join(compress ? " | " : "\n", lines.Select(l => l.Trim()));
		}
	}

	// Its 'callback' function calls Common.Actionscript.Callback.Call in the managed parts, the way the player does.
	[ScriptClass("com.adobe.pash.events::DotNetCallback")]
	public class DotNetCallback : ASObject
	{
		public DotNetCallback()
		{
			FunctionObject fn = null;
			fn = new FunctionObject("callback", (self, args) => Bridge.CallMethod("Common.Actionscript.Callback, Common", "Call", fn, new ArrayObject(args)));
			callback = fn;
		}
		public FunctionObject callback { get; private set; }
	}
}
