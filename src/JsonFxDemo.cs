/*
 * Runs a JsonFx round-trip benchmark once at start. A coroutine calls PrintResults, which runs ten
 * timed passes. Each pass writes a fresh TestClass with a changed vec.y to compact JSON and parses
 * that text back into a new TestClass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using PelraVio;

public class JsonFxDemo : MonoBehaviour
{
    public string query = "#Unity3d";


    void Start()
    {
        StartCoroutine(PerformSearch(query));
    }

    void PrintResults(string rawJson)
    {
        for (int k = 0; k < 10; k++)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            StringBuilder outputBuilder = new StringBuilder();
            JsonWriterSettings writerSettings = new JsonWriterSettings();
            writerSettings.PrettyPrint = false;
            // The converter is attached to the writer here and to the reader below, so the vector
            // field goes through the same conversion both ways.
            writerSettings.AddTypeConverter(new VectorConverter());

            TestClass testClass = new TestClass();
            testClass.vec.y = 128.5136f;
            JsonWriter writer = new JsonWriter(outputBuilder, writerSettings);
            writer.Write(testClass);

            JsonReaderSettings settings = new JsonReaderSettings();
            // to read values such as "1, 2, 3" as Vector3 correctly we need to attach the appropriate type converter.
            settings.AddTypeConverter(new VectorConverter());
            JsonReader reader = new JsonReader(outputBuilder.ToString(), settings);
            TestClass parsed = (TestClass)reader.Deserialize(typeof(TestClass));

            sw.Stop();
        }
    }

    IEnumerator PerformSearch(string query)
    {
        PrintResults(null);

        // Yielding 0 only hands control back for one frame; all the work has already run
        // synchronously in the first step.
        yield return 0;
    }
}
