/*
 * Cells that tie a named cell of an EveController to an optional reflected model property. UICell
 * holds the name and a ModelProperty, and EveCell and AdamCell add the controller. AdamCell reads
 * and writes the cell's value through the controller by name on every access, converting it with
 * the typed accessors of any_regular_t. Assigning a change handler for the first time asks the
 * controller to monitor that cell.
 */
namespace Common.UI
{
	public class UICell
	{
		public UICell(string aName, ModelProperty modelProperty = null)
		{
			name = aName;
			// A missing property becomes one with no object and an empty name, so property is
			// never null, reads as null and ignores writes.
			if (modelProperty == null)
			{
				property = new ModelProperty(null, "");
			} else {
				property = modelProperty;
			}
		}

		public string name { get; private set; }
		public ModelProperty property { get; private set; }
	}
	
	public class EveCell<WidgetType> : UICell
	{
		public delegate void ValueChangedHandler(string cellName, any_regular_t cellValue);
		
		public EveCell(EveController owner, string cellName, ModelProperty property = null) : base(cellName, property) 
		{
			this.controller = owner; 
		} 
		
		public EveController controller { get; private set; }
		
		private bool mChangedInited = false;
		private ValueChangedHandler mChanged;
		public ValueChangedHandler changed 
		{ 
			get 
			{ 
				return mChanged; 
			} 
			
			set 
			{ 
				// Only the first assignment calls monitor_cell_value, even when the value assigned
				// is null. Later assignments replace the handler, because this is a plain
				// assignment, not a delegate combine.
				if (!mChangedInited) 
				{ 
					controller.monitor_cell_value(name); 
					mChangedInited = true; 
				} 
				
				mChanged = value; 
			}
		}
	}

	public class AdamCell : UICell
	{
		public delegate void CellValueChangedHandler(string cellName, any_regular_t cellValue);
		
		public AdamCell(EveController owner, string cellName, ModelProperty property = null) : base(cellName, property) 
		{ 
			this.controller = owner; 
		}
		
		public EveController controller { get; private set; }
		/// <summary>
		/// The value is not cached: every get calls get_cell_value and every set calls
		/// set_cell_value, so each typed property below costs at least one controller call.
		/// </summary>
		public any_regular_t any_value 
		{
			get 
			{ 
				return controller.get_cell_value(this.name); 
			} 
			set 
			{ 
				controller.set_cell_value(this.name, value); 
			} 
		}
		public string stringValue 
		{
			get 
			{ 
				return this.any_value.stringValue; 
			} 
			
			set 
			{ 
				// Read-modify-write: fetch the current value from the controller, change it, then
				// pass it back through set_cell_value so the controller receives the update. Each
				// typed setter below follows the same pattern.
				any_regular_t any = this.any_value; 
				any.stringValue = value; 
				this.any_value = any;
			}
		}

        public string nameValue
        {
            get
            {
                return this.any_value.nameValue;
            }

            set
            {
                any_regular_t any = this.any_value;
                any.nameValue = value;
                this.any_value = any;
            }
        }

		public bool boolValue 
		{
			get 
			{ 
				return this.any_value.boolValue; 
			} 
			
			set 
			{ 
				any_regular_t any = this.any_value; 
				any.boolValue = value; 
				this.any_value = any; 
			}
		}
		
		public int intValue 
		{
			get 
			{ 
				return this.any_value.intValue; 
			} 
			
			set 
			{ 
				any_regular_t any = this.any_value; 
				any.intValue = value; 
				this.any_value = any; 
			}
		}
		
		public float floatValue 
		{
			get 
			{ 
				return this.any_value.floatValue; 
			} 
			
			set 
			{ 
				any_regular_t any = this.any_value; 
				any.floatValue = value; 
				this.any_value = any; 
			}
		}
		
		public double doubleValue 
		{
			get 
			{ 
				return this.any_value.doubleValue; 
			} 
			
			set 
			{ 
				any_regular_t any = this.any_value; 
				any.doubleValue = value; 
				this.any_value = any; 
			}
		}

		public object propertyValue 
		{
			get 
			{ 
				if (this.property != null) 
				{ 
					return this.property.value; 
				}
				return null; 
			} 
			
			set 
			{ 
				if (this.property != null) 
				{ 
					this.property.value = value;
				} 
			}
		}
		
		private bool mChangedInited = false;
		private CellValueChangedHandler mChanged;
		public CellValueChangedHandler changed 
		{ 
			get 
			{ 
				return mChanged; 
			} 
			
			set 
			{ 
				if (!mChangedInited) 
				{ 
					controller.monitor_cell_value(this.name); 
					mChangedInited = true; 
				} 
				
				mChanged = value; 
			}
		}
		
		public T AsWidget<T>() where T : Widget
		{
			return controller.GetCellAsWidget<T>(this.name);
		}
		
		/// <summary>
		/// Focus is requested by this cell's name; with no argument the reason is ACTIVATION.
		/// </summary>
		public void GainFocus(Widget.FocusChangeReason reason = Widget.FocusChangeReason.ACTIVATION)
		{
			controller.focus_cell(this.name, reason);
		}
	}
}
