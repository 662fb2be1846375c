using System;
using System.Windows.Forms;
using System.Xml.XPath;

using FlexXML;


namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexTask.
	/// </summary>
	public class FlexTask : FlexValue
	{
		// condition
		protected string m_condition;
		public string Condition 
		{ 
			get { return this.m_condition; }
			set { ; }
		}

		// toDOList
		protected FlexValueList m_ToDoList;
        public FlexValueList ToDoList 
		{ 
			get { return this.m_ToDoList; }
			set { ; }
		}

		public FlexTask(string element, string name, string val, FlexAttributeList flexAttributeList)
			: base(null, element, name, val, flexAttributeList)
		{
			this.m_condition = null;
			this.m_ToDoList= null;
		}

		public override void Init(XPathNodeIterator iter)
		{
			base.Init(iter);

			this.m_condition= FlexXML.FlexXML.GetAttributeString(iter, "condition", null);

			// Task-like elements are added with a FlexTask and value-like ones with a FlexValue;
			// Handle later tells the entries apart with an is FlexTask test. Elements with any
			// other name are skipped.
			FlexValue flexValue= new FlexValue(null);
            FlexTask flexTask= new FlexTask(null, null, null, null);

			this.m_ToDoList= new FlexValueList();
			XPathNodeIterator iterElement= iter.Current.Select("*");
			while(iterElement.MoveNext()) 
			{
				switch(iterElement.Current.Name)
				{
					case "action":
						this.m_ToDoList.Add(flexValue, iterElement);
						break;

					case "break":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;
				
					case "case":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;

					case "for":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;

					case "function":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;

					case "if":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;

					case "property":
						this.m_ToDoList.Add(flexValue, iterElement);
						break;

					case "switch":
						this.m_ToDoList.Add(flexTask, iterElement);
						break;

					case "variable":
						this.m_ToDoList.Add(flexValue, iterElement);
						break;

					case "variant":
						this.m_ToDoList.Add(flexValue, iterElement);
						break;
				}
			} 
		}

		/// <summary>
		/// Returns an empty task that carries this task's FlexTracing.
		/// </summary>
		public override FlexValue New(FlexTracing flexTracing)
		{
            FlexTask t= new FlexTask(null, null, null, null);
			t.FlexTracing= this.FlexTracing;
			return t;
		}

		/// <summary>
		/// A null condition or the literal true passes without formatting. Anything else goes
		/// through DeFormat and then FlexControl.CheckCondition, which must return exactly true.
		/// </summary>
		public static bool CheckCondition(FlexControl flexControl, string condition)
		{
			try 
			{				
				if(condition == null || "true" == condition) return true;

				condition= FlexControl.DeFormat(
					(flexControl == null) ? null : flexControl.IFlexControl,
					flexControl, condition);
				return (FlexControl.CheckCondition(flexControl, condition) == "true");
			}
			catch(Exception e) 
			{
				throw e;
			}
		}

		/// <summary>
		/// Returns true if the task ran or was skipped by a pending break, and false only when its
		/// condition fails; a null control counts as done. In switch mode only case children run,
		/// and the first whose condition holds ends the switch: with case A false and case B true,
		/// A returns false, B runs, and the switch returns.
		/// </summary>
		public bool Handle(FlexControl flexControl, ref int breaks, bool b_switch, bool b_log)
		{
			try 
			{
				if(flexControl == null) return true;

				// A pending break skips this task and uses up one level.
				if(breaks > 0) 
				{
					breaks--;
					return true;
				}

				FlexValue flexValue;
				FlexTask flexTask;
				string n_value;

				if(CheckCondition(flexControl, this.Condition)) 
				{
					if(this.ToDoList != null && this.ToDoList.Count != 0) 
					{
						string name;

						foreach(FlexValue flexValueTask in this.ToDoList) 
						{
							name= FlexControl.DeFormat(
								flexControl.IFlexControl,
								flexControl, 
								flexValueTask.Name);

							if(flexValueTask is FlexTask) 
							{
								flexTask= (FlexTask)flexValueTask;

								if(b_switch) 
								{
									if(flexTask.Element == "case") 
									{
										if(flexTask.Handle(flexControl, ref breaks, false, b_log))
										{
											return true;
										}
									}
								}
								else 
								{
									if(flexTask.Element == "if")
									{
										flexTask.Handle(flexControl, ref breaks, false, b_log);
									}

									if(flexTask.Element == "switch") 
									{
										flexTask.Handle(flexControl, ref breaks, true, b_log);
									}
									else 

										if(flexTask.Element == "for") 
									{
										FlexValue indexVariable= null;
										string indexName= flexTask.FlexAttributeList["for", "index"];
										if(indexName != null) 
										{
											indexVariable= flexControl.IFlexControl.FlexVariableList.Find(indexName, flexControl.FlexTracing);                                            
											if(indexVariable == null) 
											{
												flexControl.IFlexControl.OnError(flexControl, "Unknown variable '" + indexName + "' as index in a for loop.");
											}
										}

										int start= FlexControl.DeFormat(
											flexControl.IFlexControl, 
											flexControl, 
											flexTask.FlexAttributeList["for", "start"], 0);

										int stop= FlexControl.DeFormat(
											flexControl.IFlexControl,
											flexControl,
											flexTask.FlexAttributeList["for", "stop"], 0);

										int step= FlexControl.DeFormat(
											flexControl.IFlexControl,
											flexControl,
											flexTask.FlexAttributeList["for", "step"], 1);

										// Stop is inclusive. The defaults of start 0, stop 0 and
										// step 1 run the body once, and start 1 with stop 3 sets
										// the index variable to 1, 2 and 3.
										for(int j= start; j <= stop; j += step) 
										{
											if(indexVariable != null) 
											{
												indexVariable.Value = j.ToString();
											}

											flexTask.Handle(flexControl, ref breaks, false, b_log);

											// A break inside the body ends the loop: j is set to
											// stop so that the step pushes it past, and one level
											// is consumed.
											if(breaks > 0) 
											{
												j= stop;
												breaks--;
											}
										}
									}
									else 

										if(flexTask.Element == "break")
									{
										if(CheckCondition(flexControl, flexTask.Condition))
										{
											// The level is one more than requested because the
											// body that holds the break takes one off on return.
											// For level 1 in a for body, breaks becomes 2, the
											// body returns with 1, and the loop ends with 0.
											breaks= FlexControl.DeFormat(
												flexControl.IFlexControl, 
												flexControl, 
												flexTask.FlexAttributeList["break", "level"], 1) + 1;
										}
									}
									else 

										if(flexTask.Element == "function")
									{
										// The function is looked up by name in the interface's
										// function list and run on the same control; an unknown
										// name does nothing.
										flexTask= (FlexTask)flexControl.IFlexControl.FlexFunctionList.Find(
											flexTask.Element, 
											name); 

										if(flexTask != null) 
										{
											if(flexControl != null && flexControl.FlexTracing != null) 
											{
												flexControl.FlexTracing.TraceFunction(
													flexControl, 
													FlexControl.DeFormat(flexControl.IFlexControl, flexControl, flexTask.Name));
											}

											flexTask.Handle(flexControl, ref breaks, false, b_log);
										}
									}
								}
							}
							else 
							{
								if("action"== flexValueTask.Element) 
								{
									// Execute's result is stored only if the action has a return
									// attribute that names an existing variable.
									n_value= flexControl.IFlexControl.Execute(flexControl, flexValueTask, b_log);

									FlexValue ae = flexValueTask.FlexAttributeList.Find(
										flexValueTask.Element,
										"return");
									if(ae != null)
									{
										flexValue= flexControl.IFlexControl.FlexVariableList.Find(ae.Value, flexControl.FlexTracing);
										if(flexValue != null) flexValue.Value= n_value;
									}
								}
								else 
									if("property" == flexValueTask.Element) 
								{
									// The name this targets the running control, and any other
									// name is looked up. Each resolved attribute except name is
									// applied as a property, and a rejected one is reported
									// without stopping the rest.
									FlexControl flexNamedControl= (name == "this")
										? flexControl
										: flexControl.IFlexControl.FindFlexControl(name);

									if(flexNamedControl != null) 
									{
										FlexValueList flexValueList= flexValueTask.ResolveAttributeList(flexControl);
										foreach(FlexValue settingValue in flexValueList) 
										{
											if(settingValue.Name != "name") 
											{
												if(!flexNamedControl.SetProperty(settingValue.Name, settingValue.Value, b_log)) 
												{
													flexNamedControl.IFlexControl.OnError(flexControl, 
														"Unknown property '" + settingValue.Name + 
														"' or invalid property value '" + settingValue.Value + 
														"' set to control '" + flexNamedControl.Name + "'.");
												}
											}
										}
									}
									else 
									{
										flexControl.IFlexControl.OnError(flexControl, "Unknown control '" + name + "' used in property setting.");
									}
								}
								else 
									if("variable" == flexValueTask.Element) 
								{
									flexValue= flexControl.IFlexControl.FlexVariableList.Find(name, flexControl.FlexTracing);
									if(flexValue != null) 
									{
										// An unknown variable name is passed over without an
										// error.
										flexValue.Value= FlexControl.DeFormat(
											flexControl.IFlexControl, 
											flexControl, 
											flexValueTask.Value);
									}
								}
								else 
									if("variant" == flexValueTask.Element) 
								{
									if(flexControl != null && flexControl.FlexTracing != null) 
									{
										flexControl.FlexTracing.TraceVariant(
											flexControl, 
											FlexControl.DeFormat(flexControl.IFlexControl, flexControl, flexValueTask.Name));
									}

									// Each direct child of the root control is asked to activate
									// this variant.
									foreach(FlexControl c in flexControl.IFlexControl.RootFlexControl.Childs)
									{
										c.ActivateVariant(flexValueTask);
									}
								}
							}

							// A break raised by this entry or a nested task stops the list here
							// and uses up one level.
							if(breaks > 0) 
							{
								breaks--;
								return true;
							}
						}
					}
					return true;
				}
			}
			catch(Exception e) 
			{
				throw e;
			}
			// Reached only when the condition fails.
			return false;
		}
	}
}
