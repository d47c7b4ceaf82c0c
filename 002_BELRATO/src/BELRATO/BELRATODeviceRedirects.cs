using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Linq;

namespace BCAPI
{
	public class BCAPIDeviceRedirects : Dictionary<String,String>
	{
		[DataContract(Name = "Redirect")]
		public class RedirectContract
		{
			[DataMember]
			public String device;
			[DataMember]
			public String path;
			public RedirectContract(String device, String path)
			{
				this.device = device;
				this.path = path;
			}
		}

		public void				SetRedirect(String device, String path) //Convenience function due to silly usual indexing of device and path
		{
			Add(device, path);
		}

		public String			GetRedirect(String device)
		{
			return this[device];
		}

		public void				InitializeFromJSON(Array jsonObj)
		{
			foreach (RedirectContract rc in jsonObj)
			{
				this[rc.device] = rc.path;
			}
			return;
		}

		public Array			ToJSON()
		{
			RedirectContract[]														retVal;
			int																		currIdx;
			
			retVal = new RedirectContract[Count];
			currIdx = 0;
			
			foreach (KeyValuePair<String, String> kvp in this)
			{
				retVal[currIdx++] = new RedirectContract(kvp.Key, kvp.Value);
			}
			
			return retVal;
		}

		public String			ToJSONString()
		{
			String																	retVal = null;
			Array																	jsonOut;
						
			jsonOut = ToJSON();
				
			using (MemoryStream jsonMStream = new MemoryStream())
			{
				DataContractJsonSerializer											serializer = 
					new DataContractJsonSerializer(typeof(RedirectContract[]));
				serializer.WriteObject(jsonMStream, jsonOut);

				jsonMStream.Flush();
				jsonMStream.Position = 0;

				StreamReader														jsonStreamReader = new StreamReader(jsonMStream);
				retVal = jsonStreamReader.ReadToEnd();
			}
			return retVal;
		}

		public static BCAPIDeviceRedirects	FromJSON(Array jsonObj)
		{
			BCAPIDeviceRedirects												retVal = new BCAPIDeviceRedirects();

			retVal.InitializeFromJSON(jsonObj);

			return retVal;
		}

		public static BCAPIDeviceRedirects	FromJSONString(String jsonStr)
		{
			BCAPIDeviceRedirects												retVal = null;

			using (MemoryStream inputStream = new MemoryStream(Encoding.Unicode.GetBytes(jsonStr ?? "")))
			{
				DataContractJsonSerializer										serializer = 
					new DataContractJsonSerializer(typeof(RedirectContract[]));
				Array															currObj = (Array)serializer.ReadObject(inputStream);

				if (currObj != null)
				{
					retVal = BCAPIDeviceRedirects.FromJSON(currObj);
				}
			}
			return retVal;
		}

		public static Boolean				TestJSON()
		{
			Boolean																	retVal = true;
			
			BCAPIDeviceRedirects												testSet1 = new BCAPIDeviceRedirects();
			testSet1.Add("abc", "some.redirect.path");
			testSet1.Add("def", "some.other.redirect.path");
			testSet1.Add("ghi", "yet.another.redirect.path");

			String																testStr = testSet1.ToJSONString();

			BCAPIDeviceRedirects												testSet2 = FromJSONString(testStr);

			Trace.WriteLine ("Got JSON data:");
			Trace.WriteLine (testStr);

			if (testSet2 != null && testSet2.SequenceEqual(testSet1))
			{
				Trace.WriteLine ("Yay!");
				retVal = true;
			}
			else
			{
				Trace.WriteLine ("Boo!");
				retVal = false;
			}
			return retVal;
		}
	}
}
