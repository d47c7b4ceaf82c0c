/*
 * Reads and writes one named property of a model object by reflection, looking the property up
 * again on every access. When the property cannot be found, a read returns null and a write does
 * nothing.
 */
using System;
using System.Reflection;
using Common.Drawbot;

namespace Common.UI
{
	public class ModelProperty
	{
		public ModelProperty(object modelObj, string propertyName)
		{
			modelObject = modelObj;
			name = propertyName;
		}
		
		public string name { get; set; }
		public object modelObject { get; set; }		
		
		public object value
		{
			get
			{
				PropertyInfo pi = getPropertyInfo();
				if (pi != null)
				{
					return pi.GetValue(modelObject, null);
				}
				return null;
			}
			
			set
			{
				PropertyInfo pi = getPropertyInfo();
				if (pi != null)
				{
					pi.SetValue(modelObject, value, null);
				}
			}
		}

		public PropertyInfo getPropertyInfo()
		{
			PropertyInfo prop = null;
			if (name.Length > 0 && modelObject != null)
			{
				try
				{
					// BindingFlags.NonPublic | Instance matches only non-public instance
					// properties, so a public property with this name gives null here.
					prop = modelObject.GetType().GetProperty(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				}
				catch (NullReferenceException ) {}
			}
			return prop;
		}
	}
}
