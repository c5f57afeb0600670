/*
 * Stand-in for the BepInEx mod loader, which cannot be had here: only the members the plug-in uses,
 * and the lookup by section and key that an in-game config manager needs. A plug-in's settings live
 * in BepInEx/config/<GUID>.cfg under the working directory, as [Section] headers followed by
 * "Key = value" lines; the file is read once when opened and written again on every Bind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute
	{
		/// <summary>
		/// Version is ignored in this stub, while BepInEx keeps it on the attribute.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version)
		{
			this.GUID = GUID;
			this.Name = Name;
		}

		public string GUID { get; }
		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin()
		{
			var plugin = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
			Config = new ConfigFile(Path.Combine("BepInEx", "config", plugin.GUID + ".cfg"));
			Logger = new ManualLogSource(plugin.Name);
		}

		public ConfigFile Config { get; }
		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource
	{
		private readonly string sourceName;

		public ManualLogSource(string sourceName)
		{
			this.sourceName = sourceName;
		}

		public void LogInfo(object data)
		{
			Console.WriteLine("[Info   :{0}] {1}", sourceName, data);
		}
	}
}

namespace BepInEx.Configuration
{
	public class ConfigFile
	{
		private readonly string path;
		// What the file held when it was opened, keyed by "Section\nKey".
		private readonly Dictionary<string, string> read = new Dictionary<string, string>();
		private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

		public ConfigFile(string path)
		{
			this.path = path;
			if (!File.Exists(path)) return;
			string section = "";
			foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
			{
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2);
				}
				else if (equals > 0 && !line.StartsWith("#"))
				{
					read[section + "\n" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
				}
			}
		}

		public ConfigEntryBase this[string section, string key]
		{
			// A missing section and key throws InvalidOperationException here, unlike BepInEx,
			// whose lookup throws KeyNotFoundException.
			get { return entries.First(e => e.Section == section && e.Key == key); }
		}

		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
		{
			var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
			if (read.TryGetValue(section + "\n" + key, out string text))
			{
				entry.SetSerializedValue(text);
			}
			// Binding the same section and key twice adds a second entry here, whereas BepInEx
			// returns the entry already bound.
			entries.Add(entry);
			Save();
			return entry;
		}

		private void Save()
		{
			var text = new StringBuilder();
			foreach (var section in entries.GroupBy(e => e.Section))
			{
				text.AppendLine("[" + section.Key + "]");
				foreach (ConfigEntryBase entry in section)
				{
					text.AppendLine(entry.Key + " = " + entry.GetSerializedValue());
				}
				text.AppendLine();
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text.ToString());
		}
	}

	public class ConfigDescription
	{
		/// <summary>
		/// The description text is dropped in this stub, unlike BepInEx, which keeps it in a
		/// Description property.
		/// </summary>
		public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
		{
			AcceptableValues = acceptableValues;
		}

		public AcceptableValueBase AcceptableValues { get; }
	}

	public abstract class AcceptableValueBase
	{
		public abstract object Clamp(object value);
	}

	public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
	{
		private readonly T minValue;
		private readonly T maxValue;

		public AcceptableValueRange(T minValue, T maxValue)
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
		}

		public override object Clamp(object value)
		{
			if (minValue.CompareTo(value) > 0) return minValue;
			if (maxValue.CompareTo(value) < 0) return maxValue;
			return value;
		}
	}

	public abstract class ConfigEntryBase
	{
		protected ConfigEntryBase(string section, string key)
		{
			Section = section;
			Key = key;
		}

		public string Section { get; }
		public string Key { get; }

		public abstract string GetSerializedValue();

		/// <summary>
		/// Sets the value from its text in invariant culture; text that doesn't parse changes nothing.
		/// </summary>
		public abstract void SetSerializedValue(string value);
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase
	{
		private readonly AcceptableValueBase acceptableValues;
		private T value;

		internal ConfigEntry(string section, string key, T defaultValue, ConfigDescription description) : base(section, key)
		{
			acceptableValues = description?.AcceptableValues;
			Value = defaultValue;
		}

		public event EventHandler SettingChanged;

		public T Value
		{
			get { return value; }
			set
			{
				T clamped = acceptableValues == null ? value : (T)acceptableValues.Clamp(value);
				if (Equals(this.value, clamped)) return;
				this.value = clamped;
				// A change is not written back to the file here; BepInEx saves the file on each
				// change by default.
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public override string GetSerializedValue()
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public override void SetSerializedValue(string value)
		{
			try
			{
				Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (FormatException)
			{
			}
		}
	}
}
