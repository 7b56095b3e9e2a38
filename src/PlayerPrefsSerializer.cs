using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;


public class PlayerPrefsSerializer
{
    public static BinaryFormatter bf = new BinaryFormatter();

    public static void Save(string prefKey, object serializableObject)
    {

        System.IO.MemoryStream memStream = new System.IO.MemoryStream();
        bf.Serialize(memStream, serializableObject);
        string serialValue = System.Convert.ToBase64String(memStream.ToArray());

        PlayerPrefs.SetString(prefKey, serialValue);
    }

    public static T Load<T>(string prefKey)
    {
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return default(T);
        }

        string serialString = PlayerPrefs.GetString(prefKey);

        System.IO.MemoryStream memStream = new System.IO.MemoryStream
            (System.Convert.FromBase64String(serialString));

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
