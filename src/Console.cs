/*
 * Provides pieces for a debug console. An attribute tags methods as named commands or GUI entries.
 * Holders pair a command name with a handler that turns a dictionary of string arguments into a
 * reply string, or pair a GUI name with an action and a visibility flag. Log records can be
 * serialised to XML. XmlSupport converts any XmlSerializer-compatible type to and from XML
 * strings, files or PlayerPrefs entries, and its readers are built with no resolver.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

using Debug = UnityEngine.Debug;


/// <summary>
/// Can be applied several times to one method. The shorter constructors chain to the full one, with
/// empty help text and IsGUI false.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
public sealed class DebugCommandAttribute : System.Attribute
{
    public DebugCommandAttribute(string name)
        : this(name, string.Empty, false)
    { 
        
    }
    public DebugCommandAttribute(string name, bool isgui)
        : this(name, string.Empty, isgui)
    {

    }
    public DebugCommandAttribute(string name, string helptext)
        : this(name, helptext, false)
    {

    }
    public DebugCommandAttribute(string name, string helptext, bool isgui)
    {
        Name=name;
        HelpText = helptext;
        IsGUI = isgui;
    }
    public string Name
    {
        get;
        set;
    }
    public string HelpText
    {
        get;
        set;
    }
    public bool IsGUI
    {
        get;
        set;
    }
}

/// <summary>
/// Name, help text and handler are readonly and set only in the constructor. The two-argument form
/// leaves the help text null rather than empty, and each getter reads its field under a lock on the
/// instance.
/// </summary>
public sealed class DebugCommandInfor
{
    private readonly string _Command = null;
    private readonly string _HelpText = null;
    private readonly Func<Dictionary<string, string>, string> _Handler = null;
    public DebugCommandInfor(string command,  Func<Dictionary<string, string>, string> handler)
        : this(command, null, handler)
    { }

    public DebugCommandInfor(string command, string helptext,  Func<Dictionary<string, string>, string> handler)
    {
        _Command = command;
        _HelpText = helptext;
        _Handler = handler;
    }
    public string Command
    {
        get
        {
            lock (this) return _Command;
        }
    }
    public string HelpText
    {
        get
        {
            lock (this) return _HelpText;
        }
    }

    public Func<Dictionary<string, string>, string> Handler
    {
        get
        {
            lock (this) return _Handler;
        }
    }
}

public sealed class DebugGUIInfor
{
    private readonly string _Name = null;
    private readonly Action _Handler = null;

    /// <summary>
    /// This is the only mutable field of the holder, and it is read and written under the same
    /// instance lock as the getters.
    /// </summary>
    private bool _Visible = false;

    public DebugGUIInfor(string name, Action handler)
    {
        _Name = name;
        _Handler = handler;
    }
    public string Name
    {
        get
        {
            lock (this) return _Name;
        }
    }
    public Action Handler
    {
        get
        {
            lock (this) return _Handler;
        }
    }
    public bool Visible
    {
        get
        {
            lock (this) return _Visible;
        }
        set
        {
            lock (this) _Visible = value;
        }
    }
}

/// <summary>
/// Root object for a saved log file, whose Logs list is written as an XML array element.
/// </summary>
public sealed class LogFileXml
{
	[System.Xml.Serialization.XmlArray]
	public List<LogInfor> Logs = new List<LogInfor>();
}

public sealed class LogInfor
{
	/// <summary>
	/// Excluded from XML, so a loaded entry always starts with its stack collapsed.
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public bool ShowStack = false;
	public string Message = string.Empty;
	public string StackTrace = string.Empty;
	public LogType MessageType = LogType.Log;

	/// <summary>
	/// XmlSerializer needs this parameterless constructor to create entries while deserialising.
	/// </summary>
	public LogInfor() : this(string.Empty, string.Empty, LogType.Log) { }

	public LogInfor(string message, string trace, LogType type)
	{
		Message = message;
		StackTrace = trace;
		MessageType = type;
		ShowStack = false;
	}
}

public static class XmlSupport
{
	/// <summary>
	/// With XmlResolver set to null, the reader does not fetch external entities or DTDs named in
	/// the input.
	/// </summary>
	private static XmlReaderSettings CreateReaderSettings()
	{
		XmlReaderSettings settings = new XmlReaderSettings();
		settings.XmlResolver = null;
		return settings;
	}

	public static string Write<T>(T data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (StringWriter writer = new StringWriter())
		{
			serializer.Serialize(writer, data);
			return writer.ToString();
		}
	}

	/// <summary>
	/// File.Create replaces any existing file of that name.
	/// </summary>
	public static void WriteFile<T>(string filename, T data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (FileStream stream = File.Create(filename))
		{
			serializer.Serialize(stream, data);
			stream.Flush();
			stream.Close();
		}
	}

	/// <summary>
	/// Deserialize wraps malformed or mismatched XML in an InvalidOperationException, which reaches
	/// the caller.
	/// </summary>
	public static T Read<T>(string data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (StringReader reader = new StringReader(data))
		using (XmlReader xmlReader = XmlReader.Create(reader, CreateReaderSettings()))
		{
			return (T)serializer.Deserialize(xmlReader);
		}
	}

	public static T ReadFile<T>(string filename)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(T));
		using (StreamReader reader = File.OpenText(filename))
		using (XmlReader xmlReader = XmlReader.Create(reader, CreateReaderSettings()))
		{
			return (T)serializer.Deserialize(xmlReader);
		}
	}

	/// <summary>
	/// Deletes any old value under the key before storing the new XML string.
	/// </summary>
	public static void WritePrefs<T>(string name, T data)
	{
		string xml = Write<T>(data);
		string key = string.Format(name);
		PlayerPrefs.DeleteKey(key);
		PlayerPrefs.SetString(key, xml);
	}

	/// <summary>
	/// Returns default(T), which is null for reference types, when the key is absent. A stored
	/// string that is not valid XML for T throws.
	/// </summary>
	public static T ReadPrefs<T>(string Name)
	{
		return PlayerPrefs.HasKey(Name) ? Read<T>(PlayerPrefs.GetString(Name)) : default(T);
	}

	public static void RemovePrefs(string Name)
	{
		if (PlayerPrefs.HasKey(Name))
		{
			PlayerPrefs.DeleteKey(Name);
		}
	}
}
