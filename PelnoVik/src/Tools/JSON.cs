/*
 * Lazily creates one shared JavaScriptSerializer on first use and reuses it for every later JSON
 * encode and decode call.
 */
using System.Web.Script.Serialization;

namespace PelnoVik.Tools{
	public class JSON{
		protected static JavaScriptSerializer json=null;
		protected static void setup(){
			if(json==null)json=new JavaScriptSerializer();
		}
		public static T decode<T>(string input){
			setup();
			return json.Deserialize<T>(input);
		}
		public static string encode(object input){
			setup();
			return json.Serialize(input);
		}
	}
}
