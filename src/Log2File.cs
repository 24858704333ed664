/*
 * Collects the session's error and exception log messages and writes them to the log file. Each
 * message becomes one Base64 line holding a JSON record with the current member id and device
 * details. SaveLog writes a given log text followed by the collected lines. On quit, the collected
 * lines are written again if any error was seen.
 */
using PelraVio;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System;
using System.Text;
using UnityEngine;

public class Log2File : Singleton<Log2File>
{
    private string last50Log;
    private bool haveError;
    private string logs = string.Empty;
    string logPath { get { return AppConst.LogPath; } }
    protected override void Awake()
    {
        base.Awake();

        Application.logMessageReceived += LogHandler;
    }

    private void LogHandler(string condition, string stackTrace, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            string m_id = null;
            DataProxy dp = Facade.Instance.RetrieveProxy("DataProxy") as DataProxy;
            // Each link of the chain is checked, so an error logged before a member is loaded is
            // recorded with a null m_id.
            if (dp != null && dp.gameData != null && dp.gameData.localData != null && dp.gameData.localData.currentMember != null && dp.gameData.localData.currentMember.member != null)
            {
                m_id = dp.gameData.localData.currentMember.member.m_id;
            }
            logs += EncodLog(condition, stackTrace, m_id);
            if(type == LogType.Exception || type == LogType.Error)
            {
                haveError = true;
            }
        }
    }

    public static string EncodLog(string condition, string stackTrace, string m_id = null)
    {
        UTF8Encoding encoder = new UTF8Encoding();
        ErrorLogRecord log = new ErrorLogRecord()
        {
            m_id = m_id,
            onerror_datetime = DateTime.Now,
            error_message = condition + " " + stackTrace,
            device_model = SystemInfo.deviceModel,
            os_version = SystemInfo.operatingSystem,
            network_status = (int)Application.internetReachability,
            version = AppConst.Version
        };
        // The record is serialized to JSON, encoded as UTF-8 and converted to Base64; the newline
        // keeps each record on its own line in the file.
        return Convert.ToBase64String(encoder.GetBytes(JsonHandler.Serialize(log))) + "\n";      
    }

    public void SaveLog(string log)
    {
        if (!String.IsNullOrEmpty(log))
        {
            // A null or empty argument keeps the previously saved text.
            last50Log = log;
        }
        if (!String.IsNullOrEmpty(logs) && logs != "\n")
        {
            FS.SaveTextFile(AppConst.LogPath, last50Log + (logs), true);
        }
        else
        {
            FS.SaveTextFile(AppConst.LogPath, last50Log, true);
        }
    }

    void OnApplicationQuit()
    {
        // Runs only when at least one error or exception was logged this session.
        if (haveError)
        {
            Facade.Instance.SendNotification("E_DataVersionReset");
            FS.SaveTextFile(AppConst.LogPath, logs, false);
        }
    }
}

public class ErrorLogRecord
{
    public string m_id;
    public DateTime? onerror_datetime;
    public string error_message;
    public string device_model;
    public string os_version;
    public int network_status;
    public string version;
}
