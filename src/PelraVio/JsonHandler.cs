/*
 * Wraps Json.NET's JsonConvert so that a failed conversion logs the exception through
 * Debug.LogError and returns a fallback value instead of throwing.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace PelraVio
{
    public static class JsonHandler
    {
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public static T Deserialize<T>(string jsonString)
        {
            T ret = default(T);
            try
            {
                ret = JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (System.Exception e)
            {
                // On failure ret stays default(T): null for reference types and zero-valued for
                // structs, so callers cannot tell it apart from JSON that held null.
                Debug.LogError(e.ToString());
            }

            return ret;
        }

        public static object Deserialize(string jsonString, Type type)
        {
            object ret = null;
            try
            {
                ret = JsonConvert.DeserializeObject(jsonString, type);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
            }

            return ret;
        }

        public static string Serialize<T>(T obj)
        {
            // Returns null after logging when serialization throws, for example on a
            // self-referencing object graph.
            string ret = null;

            try
            {
                ret = JsonConvert.SerializeObject(obj);
            }
            catch (System.Exception e) 
            {
                Debug.LogError(e.ToString());
            }

            return ret;
        }
    }
}
