namespace AS.com.adobe.muse.pageitem.data
{
	/// <summary>
	/// Follows the same pattern as PageItem, except that its method enum is named Methods rather
	/// than Method.
	/// </summary>
	public class ContentCollectionRecord : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public static string GetASClass() 
		{
			return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord>();
		}
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord>();
		}
		public ContentCollectionRecord(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollectionRecord(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Each access wraps the property value in a new ContentCollection.
		/// </summary>
		public global::AS.com.adobe.muse.pageitem.data.ContentCollection contentCollection {
			get { return new global::AS.com.adobe.muse.pageitem.data.ContentCollection(obj.GetProperty(Property.contentCollection)); }
		}
		public static string[] getSupportedIBEMergeOperations() 
		{
			return new global::AS.Array(GetClass().obj.CallMethod(Methods.getSupportedIBEMergeOperations, new object[0])).ToArray<string>();
		}
		/// <summary>
		/// The record is the receiver and the field travels as dataField.obj, so a null dataField
		/// throws before the host is reached.
		/// </summary>
		public void dispatchRecordDataChangedEvent(global::AS.com.adobe.muse.pageitem.data.ContentCollectionField dataField) 
		{
			obj.CallMethod(Methods.dispatchRecordDataChangedEvent, new object[] { dataField.obj });
		}
		private enum Methods
		{
			getSupportedIBEMergeOperations,
			dispatchRecordDataChangedEvent,
		}
		private enum Property
		{
			contentCollection,
		}
	}
	/// <summary>
	/// kJsonVersionKey is a compile-time string constant. Its value is inlined into any assembly
	/// that reads it.
	/// </summary>
	public class ContentCollection : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public const string kJsonVersionKey = "generator";
		public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollection>(); }
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollection> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollection>();
		}
		public ContentCollection(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollection(global::Common.Actionscript.Obj obj) : base(obj) {}
		public string label {
			get { return (string)obj.GetProperty(Property.label); }
		}
		private enum Property
		{
			label,
		}
	}
	/// <summary>
	/// Same shape as ContentCollection: the class lookups, two wrapping constructors and a
	/// read-only label.
	/// </summary>
	public class ContentCollectionField : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public static string GetASClass() 
		{
			return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField>();
		}
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField>();
		}
		public ContentCollectionField(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollectionField(global::Common.Actionscript.Obj obj) : base(obj) {}
		public string label {
			get { return (string)obj.GetProperty(Property.label); }
		}
		private enum Property
		{
			label,
		}
	}
	/// <summary>
	/// Moves field data between a record and a text-flow object through class-level host functions.
	/// The text flow stays an opaque host Obj and is never wrapped in a C# type.
	/// </summary>
	public class ContentCollectionFacade : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionFacade> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionFacade>();
		}
		/// <summary>
		/// The host result is cast to Obj and returned as is, so the caller receives the host's
		/// text-flow object directly.
		/// </summary>
		public static global::Common.Actionscript.Obj getFieldDataFromRecordAsTextFlow(global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord ccr, global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf) 
		{
			return (global::Common.Actionscript.Obj)GetClass().obj.CallMethod(Method.getFieldDataFromRecordAsTextFlow, new object[] { ccr.obj, ccf.obj });
		}
		/// <summary>
		/// textFlow is forwarded as the Obj itself, while ccr and ccf are unwrapped to their .obj
		/// handles.
		/// </summary>
		public static void setFieldDataForRecordFromTextFlow(global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord ccr, global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf, global::Common.Actionscript.Obj textFlow) 
		{
			GetClass().obj.CallMethod(Method.setFieldDataForRecordFromTextFlow, new object[] { ccr.obj, ccf.obj, textFlow });
		}
		/// <summary>
		/// The result is wrapped in an Array without converting its elements, so callers unwrap the
		/// page items themselves.
		/// </summary>
		public static global::AS.Array calculatePageItemsTaggedByField(global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf) 
		{
			return new global::AS.Array(GetClass().obj.CallMethod(Method.calculatePageItemsTaggedByField, new object[] { ccf.obj }));
		}
		private enum Method
		{
			getFieldDataFromRecordAsTextFlow,
			setFieldDataForRecordFromTextFlow,
			calculatePageItemsTaggedByField,
		}
	}
}
