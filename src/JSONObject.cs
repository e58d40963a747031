/*
 * Builds JSON text by hand from typed key/value pairs kept in a dictionary. The Add methods only
 * store values. ToJsonObjectString writes them out on demand and recurses into nested JSONObject
 * values, each of which uses its own builder. ToJsonArrayString joins the object text of other
 * instances into an array and ignores this instance's own entries. Strings that begin with "[" or
 * "{" are written unquoted, as raw JSON.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject{

	/// <summary>
	/// Each key may appear only once, because Dictionary.Add throws ArgumentException on a
	/// duplicate key.
	/// </summary>
	private Dictionary<string,object> jsonDict;
	public static readonly string EMPTY_JSON_OBJECT = "{}";
	public static readonly string EMPTY_JSON_ARRAY = "[]";

	/// <summary>
	/// Both builders are reused on every call and cleared at the start, so calling the same method
	/// twice gives the same text.
	/// </summary>
	private StringBuilder jsonObjectBuilder;
	private StringBuilder jsonArrayBuilder;

	public JSONObject(){
		jsonDict = new Dictionary<string,object>();
		jsonObjectBuilder = new StringBuilder();
		jsonArrayBuilder = new StringBuilder();
	}

	public void AddInt(string key,int value){
		jsonDict.Add(key,value);
	}
	public void AddFloat(string key,float value){
		jsonDict.Add(key,value);
	}
	public void AddDouble(string key,double value){
		jsonDict.Add(key,value);
	}
	public void AddString(string key,string value){
		jsonDict.Add(key,value);
	}
	public void AddBoolean(string key,bool value){
		jsonDict.Add(key,value);
	}
	public void AddJsonObject(string key,JSONObject obj){
		jsonDict.Add(key,obj);
	}

	/// <summary>
	/// Every entry is written as "key":value followed by a comma, and the last comma is then cut
	/// off. For example, AddInt("a",1) and AddString("b","x") give "a":1,"b":"x", which becomes
	/// {"a":1,"b":"x"}. With no entries the result is "{}".
	/// </summary>
	public string ToJsonObjectString(){
		jsonObjectBuilder.Length = 0;
		foreach (KeyValuePair<string,object> entry in jsonDict)
		{
			string key = entry.Key;
			object value = entry.Value;

			// A null string or a null JSONObject matches none of these type tests, so its key is
			// left out entirely.
			if (value is int) {
				jsonObjectBuilder.Append("\"" + key + "\":" + (int)value + ",");
			} else if (value is float) {
				// The invariant culture keeps the decimal point a dot, so 1.5 never becomes 1,5 on
				// a device with a comma locale.
				jsonObjectBuilder.Append("\"" + key + "\":" + ((float)value).ToString(CultureInfo.InvariantCulture) + ",");
			} else if (value is double) {
				jsonObjectBuilder.Append("\"" + key + "\":" + ((double)value).ToString(CultureInfo.InvariantCulture) + ",");
			} else if (value is string) {
				string val = (string)value;
				
				if(val.StartsWith("[") || val.StartsWith("{"))
					jsonObjectBuilder.Append("\"" + key + "\":" + val + ",");
				else
					jsonObjectBuilder.Append("\"" + key + "\":\"" + val.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\",");
				
			} else if (value is bool) {
				jsonObjectBuilder.Append("\"" + key + "\":" + ((bool)value ? "true" : "false") + ",");
			} else if (value is JSONObject) {
				JSONObject jo = (JSONObject) value;
				jsonObjectBuilder.Append("\"" + key + "\":" + jo.ToJsonObjectString() + ",");
			}
		}
		
		string partialJson = jsonObjectBuilder.ToString ();
		
		return (partialJson.Length > 0) ? "{" + partialJson.Remove (partialJson.Length  - 1) + "}" : JSONObject.EMPTY_JSON_OBJECT;
	}

	/// <summary>
	/// Objects that serialize to "{}" are dropped, and commas go only between the kept objects. For
	/// example, three objects where the middle one is empty give [{...},{...}]. If every object is
	/// empty, or the array has none, the result is "[]".
	/// </summary>
	public string ToJsonArrayString(JSONObject[] jsonObjects){
		jsonArrayBuilder.Length = 0;
		foreach (JSONObject jo in jsonObjects) {
			string currentJO = jo.ToJsonObjectString ();
			
			if (!currentJO.Equals (JSONObject.EMPTY_JSON_OBJECT)) {
				jsonArrayBuilder.Append (jsonArrayBuilder.Length == 0 ? currentJO : "," + currentJO);
			}
		}
		string partialJson = jsonArrayBuilder.ToString ();
		return (partialJson.Length > 0) ? "[" + partialJson + "]" : JSONObject.EMPTY_JSON_ARRAY;
	}
}
