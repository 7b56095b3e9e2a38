/*
 * Stores objects in PlayerPrefs as Base64 text made by a shared BinaryFormatter and reads them
 * back. Encode and Decode do the same conversion without PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


public class PlayerPrefsSerializer
{
    /// <summary>
    /// One static formatter serves all four methods, so every read goes through SavedTypesBinder.
    /// </summary>
    public static BinaryFormatter bf = new BinaryFormatter { Binder = new SavedTypesBinder() };

    /// <summary>
    /// Reads back only the types the game saves, so stored bytes cannot make any other object.
    /// </summary>
    class SavedTypesBinder : SerializationBinder
    {
        static readonly System.Type[] saved_types = { typeof(Inventory), typeof(Item), typeof(List<Item>) };

        public override System.Type BindToType(string assemblyName, string typeName)
        {
            // Matches on full type name only and ignores the assembly name. Any name other than
            // the three listed types throws SerializationException.
            System.Type type = saved_types.FirstOrDefault(t => t.FullName == typeName);
            if (type == null)
                throw new SerializationException("Not a saved type: " + typeName);
            return type;
        }
    }

    public static void Save(string prefKey, object serializableObject)
    {

        System.IO.MemoryStream memStream = new System.IO.MemoryStream();
        bf.Serialize(memStream, serializableObject);
        string serialValue = System.Convert.ToBase64String(memStream.ToArray());

        PlayerPrefs.SetString(prefKey, serialValue);
    }

    public static T Load<T>(string prefKey)
    {
        // A missing key gives default(T), which is null for reference types such as Inventory.
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return default(T);
        }

        string serialString = PlayerPrefs.GetString(prefKey);

        System.IO.MemoryStream memStream = new System.IO.MemoryStream
            (System.Convert.FromBase64String(serialString));

        // The cast throws if the stored object is not a T. Text that is not valid Base64 already
        // fails in FromBase64String.
        T loadedValue = (T)bf.Deserialize(memStream);
        return loadedValue;
    }

    public static string Encode(object serializableObject)
    {
        System.IO.MemoryStream memStream = new System.IO.MemoryStream();
        bf.Serialize(memStream, serializableObject);
        string serialized = System.Convert.ToBase64String(memStream.ToArray());

        return serialized;
    }

    public static T Decode<T>(string serialized)
    {
        System.IO.MemoryStream memStream = new System.IO.MemoryStream
            (System.Convert.FromBase64String(serialized));

        T loadedValue = (T)bf.Deserialize(memStream);
        return loadedValue;
    }
}
