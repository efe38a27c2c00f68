using System;
using UnityEngine;
using SimpleJson;

namespace DORDETEC
{
public static class InteropUtils
{
	/// <summary>
	/// Casts an object to a different type. This can be used where Convert.ChangeType()
	/// fails to work because the types in question are enums (Convert only works on primitives.)
	/// </summary>
	/// <returns>
	/// The object, cast to the specified type.
	/// </returns>
	/// <param name='obj'>
	/// An object to convert.
	/// </param>
	/// <typeparam name='EnumTy'>
	/// The type to which you would like to convert it.
	/// </typeparam>
	public static EnumTy ToEnum<EnumTy>(object obj)
	{
		// Converts to the enum's underlying integral type first, because unboxing to an enum needs
		// a boxed value of that exact underlying type. JSON numbers usually arrive as long or
		// double.
		return (EnumTy)Convert.ChangeType(obj, Enum.GetUnderlyingType(typeof(EnumTy)));
	}
	
	/// <summary>
	/// A convenience method for generating the JSON
	/// (as a string) describing an object. The object
	/// is serialized if possible.
	/// </summary>
	/// <returns>
	/// a JSON string describing the given object.
	/// </returns>
	/// <param name='obj'>
	/// Obj.
	/// </param>
	public static string ToJson(object obj)
	{
		return SimpleJson.SimpleJson.SerializeObject(obj);
	}
	

	/// <summary>
	/// Returns the object described by the given JSON.
	/// This method will transparently deserialize the
	/// object, if it is listed as serializable.
	/// If the object in question is an enum, the value
	/// is parsed as an int of the appropriate
	/// underlying value.
	/// </summary>
	/// <param name='str'>
	/// A string containing JSON describing an object.
	/// </param>
	/// <typeparam name='Ty'>
	/// The type of object expected in the JSON string.
	/// </typeparam>
	public static Ty FromJson<Ty>(string str)
	{
		if(typeof(Ty).IsEnum)
			return ToEnum<Ty>(Int32.Parse(str));
		else
			return SimpleJson.SimpleJson.DeserializeObject<Ty>(str);
	}
	
	/// <summary>
	/// Arranges for the given callback to be called when a native message is received.
	/// The message is parsed from JSON into the specified type.
	/// Returns the handle under which the callback is registered. The callback will be
	/// invoked once; repeat invocations are permitted provided repeat is specified as true.
	/// </summary>
	/// <returns>
	/// The callback handle.
	/// </returns>
	/// <param name='callback'>
	/// The callback to receive the (possibly repeated) message, parsed to the specified type.
	/// </param>
	/// <param name='repeat'>
	/// If true, the callback is repeatable, and can be invoked from native code more than once.
	/// </param>
	/// <typeparam name='ResponseTy'>
	/// The expected type of the JSON which will be passed.
	/// </typeparam>
	public static string CallbackHandleFromJson<ResponseTy>(Action<ResponseTy> callback, bool repeat = false)
	{
		var reference = Dispatch.RegisterNext(repeat, (str) => { if(callback != null) callback(FromJson<ResponseTy>(str)); });
		return reference.Handle;
	}
	
	public static string CreateObjectCallback<ObjectTy>(Action<ObjectTy> callback, bool repeat = false)
	{
		var reference = Dispatch.RegisterNext(repeat, (str) => { if(callback != null) callback(FromJson<ObjectTy>(str)); });
		return reference.Handle;
	}
	
	public static string CreateCodeCallback<CodeTy>(Action<CodeTy> callback, bool repeat = false)
	{
		return CreateObjectCallback<CodeTy>(callback, repeat);
	}
	
	public class Response<CodeTy, BodyTy>
	{
		public CodeTy code;
		public BodyTy body;
	}
	
	public static string CreateResponseCallback<CodeTy, BodyTy>(Action<CodeTy, BodyTy> callback, bool repeat = false)
	{
		var reference = Dispatch.RegisterNext(repeat, (str) => {
			var json = (SimpleJson.JsonObject)SimpleJson.SimpleJson.DeserializeObject(str);
			// The "code" field is required, and its absence throws inside the callback. "body" is
			// optional, and a missing or null body becomes default(BodyTy).
			var code = ToEnum<CodeTy>(json["code"]);
			var bodyObject = json.ContainsKey("body") ? json["body"] : null;
			BodyTy body;
			if(bodyObject == null) {
				body = default(BodyTy);
			} else if(typeof(BodyTy) == typeof(JsonArray) || typeof(BodyTy) == typeof(JsonObject)) {
				body = (BodyTy)bodyObject;
			} else {
				body = (BodyTy)SimpleJson.SimpleJson.PocoJsonSerializerStrategy.DeserializeObject(bodyObject, typeof(BodyTy));
			}
			if(callback != null) callback(code, body);
		});
		return reference.Handle;
	}

	public static void Call(AndroidJavaObject javaInstance, string method, params object[] args) {
		javaInstance.Call(method, args);
	}
	
	public static ResponseTy Call<ResponseTy>(AndroidJavaObject javaInstance, string method, params object[] args)
	{
		var responseJson = javaInstance.Call<string>(method, args);
		return FromJson<ResponseTy>(responseJson);
	}
	
	public static ResponseTy CallNative<ResponseTy>(AndroidJavaObject javaInstance, string method, params object[] args) {
		//yes, this is complete dumb. it exists only for the sake of symmetry.
		return javaInstance.Call<ResponseTy>(method, args);
	}
	
	public static void Query(AndroidJavaObject javaInstance, string method, Action callback, params object[] args)
	{
		var reference = Dispatch.RegisterNext(false, (str) => {
			if(callback != null) callback();
		});
		// The callback handle is always appended as the last argument. The native method must take
		// it in that position and reply to it once, because the registration is one-shot.
		var fixedArgs = new object[args.Length + 1];
		Array.Copy(args, fixedArgs, args.Length);
		fixedArgs[fixedArgs.Length - 1] = reference.Handle;
		javaInstance.Call(method, fixedArgs);
	}

	public static void Query<ResponseTy>(AndroidJavaObject javaInstance, string method, Action<ResponseTy> callback, params object[] args)
	{
		var reference = Dispatch.RegisterNext(false, (str) => {
			if(callback != null) callback(FromJson<ResponseTy>(str));
		});
		var fixedArgs = new object[args.Length + 1];
		Array.Copy(args, fixedArgs, args.Length);
		fixedArgs[fixedArgs.Length - 1] = reference.Handle;
		javaInstance.Call(method, fixedArgs);
	}
	
	public static void QueryString(AndroidJavaObject javaInstance, string method, Action<string> callback, params object[] args)
	{
		var reference = Dispatch.RegisterNext(false, (str) => {
			if(callback != null) callback(str);
		});
		var fixedArgs = new object[args.Length + 1];
		Array.Copy(args, fixedArgs, args.Length);
		fixedArgs[fixedArgs.Length - 1] = reference.Handle;
		javaInstance.Call(method, fixedArgs);
	}
}
}
