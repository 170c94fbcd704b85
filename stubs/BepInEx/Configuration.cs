// Stand-in for BepInEx's configuration: ConfigFile reads and writes BepInEx/config/GUID.cfg ("[Section]" and
// "Key = Value" lines), Bind takes a value found in the file, AcceptableValueRange clamps, and KeyboardShortcut is
// written "F6 + LeftControl" and is down when its main key is pressed this frame with its modifiers held.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        /// <summary>
        /// The tags are dropped in this stub; BepInEx keeps them in the description's Tags.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        internal string Secao, Chave;
        internal ConfigDescription Descricao;
        internal object Padrao;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T valor;

        public T Value
        {
            get => valor;
            // Setting a value here only clamps it and never writes the file; in BepInEx a set also
            // raises SettingChanged and, while SaveOnConfigSet is on, saves the file.
            set => valor = Descricao.AcceptableValues != null ? (T)Descricao.AcceptableValues.Clamp(value) : value;
        }

        public override string ToString() => ConfigFile.Escrever(valor);
    }

    public class ConfigFile
    {
        private readonly string arquivo;
        private readonly Dictionary<(string, string), string> lidos = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> entradas = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            arquivo = configPath;
            if (!File.Exists(arquivo)) return;
            string secao = "";
            foreach (string linha in File.ReadAllLines(arquivo).Select(l => l.Trim()))
            {
                if (linha.StartsWith("[") && linha.EndsWith("]")) secao = linha.Substring(1, linha.Length - 2);
                else if (!linha.StartsWith("#") && linha.Contains("="))
                {
                    int i = linha.IndexOf('=');
                    lidos[(secao, linha.Substring(0, i).Trim())] = linha.Substring(i + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding the same section and key a second time makes a second entry here, and Save
            // writes both; BepInEx returns the entry that is already bound.
            var entrada = new ConfigEntry<T> { Secao = section, Chave = key, Descricao = configDescription, Padrao = defaultValue };
            entrada.Value = defaultValue;
            if (lidos.TryGetValue((section, key), out string texto))
            {
                try
                {
                    entrada.Value = (T)Ler(texto, typeof(T));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    System.Console.WriteLine($"[Warning:BepInEx] {key} = {texto} is not valid; the default is kept.");
                }
            }
            entradas.Add(entrada);
            Save();
            return entrada;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            foreach (var secao in entradas.GroupBy(e => e.Secao))
            {
                sb.Append('[').Append(secao.Key).AppendLine("]").AppendLine();
                foreach (ConfigEntryBase e in secao)
                {
                    sb.AppendLine("## " + e.Descricao.Description).AppendLine("# Default value: " + Escrever(e.Padrao));
                    sb.AppendLine($"{e.Chave} = {e}").AppendLine();
                }
            }
            File.WriteAllText(arquivo, sb.ToString());
        }

        internal static string Escrever(object valor) => valor switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => valor?.ToString() ?? "",
        };

        private static object Ler(string texto, Type tipo)
        {
            if (tipo == typeof(string)) return texto;
            if (tipo == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(texto);
            return Convert.ChangeType(texto, tipo, CultureInfo.InvariantCulture);
        }
    }
}

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] teclas;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            teclas = new[] { mainKey }.Concat(modifiers).ToArray();
        }

        public KeyCode MainKey => teclas?.FirstOrDefault() ?? KeyCode.None;
        public IEnumerable<KeyCode> Modifiers => teclas?.Skip(1) ?? Enumerable.Empty<KeyCode>();

        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);

        public override string ToString() => MainKey == KeyCode.None ? "None" : string.Join(" + ", teclas);

        public static KeyboardShortcut Deserialize(string str)
        {
            // A key name that is not a KeyCode throws here, so Bind keeps the default. BepInEx's
            // Deserialize logs the error and returns an empty shortcut instead.
            KeyCode[] lidas = str.Split('+').Select(p => (KeyCode)Enum.Parse(typeof(KeyCode), p.Trim())).ToArray();
            return new KeyboardShortcut(lidas[0], lidas.Skip(1).ToArray());
        }
    }
}
