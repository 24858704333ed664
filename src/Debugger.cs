/*
 * Provides three shared helpers: Utils for writing, reading and deleting text files, Debugger for
 * colour-tagged console logging with per-category switches, and a generic Singleton base for
 * MonoBehaviours. Debugger keeps static state, so a LogConfig passed to SetLogConfig governs every
 * later IsShowLog check. Singleton resolves its instance lazily, first from the scene and then by
 * creating a new GameObject.
 */
using UnityEngine;
using System.IO;

public static class Utils
{
    /// <summary>
    /// When isCover is true the file is recreated and overwritten; otherwise info is appended, and
    /// the file is created first if it does not exist. WriteLine adds a line terminator after info.
    /// Exceptions are logged as warnings and not rethrown.
    /// </summary>
    public static void SaveFile(string path, string info, bool isCover = false)
    {
        StreamWriter sWriter = null;
        try
        {
            FileInfo fInfo = new FileInfo(path);

            if (isCover)
            {
                sWriter = fInfo.CreateText();
            }
            else
            {
                if (!fInfo.Exists)
                {
                    sWriter = fInfo.CreateText();
                }
                else
                {
                    sWriter = fInfo.AppendText();
                }
            }

            sWriter.WriteLine(info);

            sWriter.Close();
            sWriter.Dispose();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning(e);
        }
    }

    /// <summary>
    /// パスを指定してファイルの文字列を取得します
    /// </summary>
    /// <param name="path">パス</param>
    /// <returns></returns>
    public static string LoadFile(string path)
    {
        StreamReader reader = null;
        try
        {
            // Only a failure to open is caught; it is logged as an error and null is returned, so
            // callers must check for null.
            reader = File.OpenText(path);//文件路径，创建StreamReader对象
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            return null;
        }
        string info = reader.ReadToEnd();//读取StreamReader对象的内容
        reader.Close();
        reader.Dispose();
        return info;
    }

    /// <summary>
    /// ファイルを削除します
    /// </summary>
    /// <param name="path">パス</param>
    public static void DeleteFile(string path)
    {
        File.Delete(path);
    }
}

public class Debugger
{
    public enum LogType
    {
        /// <summary>
        /// その他のログ
        /// </summary>
        Other,
        /// <summary>
        /// Proxyに関するログ
        /// </summary>
        Proxy,
        /// <summary>
        /// VOに関するログ
        /// </summary>
        VO,
        /// <summary>
        /// Viewに関するログ
        /// </summary>
        View,
        /// <summary>
        /// Commandに関するログ
        /// </summary>
        Command,
        /// <summary>
        /// 通信に関するログ
        /// </summary>
        Server,
        /// <summary>
        /// 入力に関するログ
        /// </summary>
        Input,
        /// <summary>
        /// Mediatorに関するログ
        /// </summary>
        Mediator,
    }

    private static string lastLog;

    private static int logLevel = 0;

    public class LogConfig
    {
        public bool Other;
        public bool Proxy;
        public bool VO;
        public bool View;
        public bool Command;
        public bool Server;
        public bool Input;
        public bool Mediator;
    }

    private static LogConfig config = new LogConfig();

    /// <summary>
    /// Indexed by the integer value of LogType, so Other (0) uses the first entry and Mediator (7)
    /// the eighth; each entry is a hex code placed in a rich-text color tag.
    /// </summary>
    public static string[] colors =
    {
        "FFFFFF","FF0000","FF9933","FFFF00","00FF00","00FFFF","FFFF00","FF00FF","D96EBF","66FFCC","666699","AC5930","BAC74A","E38B81"
    };

    /// <summary>
    /// Replaces the whole configuration object; the default has every flag false, so IsShowLog
    /// returns false for all types until a config is set.
    /// </summary>
    public static void SetLogConfig(LogConfig config)
    {
        Debugger.config = config;
    }

    /// <summary>
    /// Wraps message in a colour tag chosen by logType, e.g. LogType.Server (5) gives "&lt;color=#"
    /// + colors[5] + "&gt;" + message + "&lt;/color&gt;", and stores the uncoloured message in
    /// lastLog.
    /// </summary>
    public static void Log(LogType logType = LogType.Other,string message = "",Object context = null)
    {
        string colorHead = "<color=#" + colors[(int)logType] + ">";
        string colorTail = "</color>";

        string text = colorHead + message + colorTail;

        Debug.Log(text,context);

        lastLog = message.ToString();
    }

    /// <summary>
    /// Returns true only when logType matches a category whose flag in the current config is true.
    /// </summary>
    public static bool IsShowLog(LogType logType)
    {
        if (LogType.Other == logType && config.Other)
        {
            return true;
        }

        if (logType == LogType.Proxy && config.Proxy)
        {
            return true;
        }

        if (logType == LogType.VO && config.VO)
        {
            return true;
        }

        if (logType == LogType.View && config.View)
        {
            return true;
        }

        if (logType == LogType.Command && config.Command)
        {
            return true;
        }

        if (logType == LogType.Server && config.Server)
        {
            return true;
        }

        if (logType == LogType.Input && config.Input)
        {
            return true;
        }

        if (logType == LogType.Mediator && config.Mediator)
        {
            return true;
        }

        return false;
    }
}

public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // On first access, reuses an existing component of type T in the scene or, failing
            // that, creates a GameObject named after T and adds T to it; later calls return the
            // cached reference.
            if(instance == null)
            {
                instance = FindObjectOfType(typeof(T)) as T;
                if(instance == null)
                {
                    instance = new GameObject(typeof(T).ToString()).AddComponent<T>();
                }
            }

            return instance;
        }
    }

    protected virtual void Awake()
    {
        // Keeps the first instance set, so another T that awakes later does not replace it.
        if(instance == null) instance = this as T;
    }

    protected Singleton()
    {

    }
}
