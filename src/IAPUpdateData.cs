/*
 * Receipt payloads grouped with a completion callback and an attempt count; store defaults to
 * android.
 */
using System;

public class IAPUpdateData
{
    public string m_id;
    public string receipt;
    public string product_id;
    public string signature;
    public string store = "android";
}

public class IAPUpdateDataGroup
{
    public IAPUpdateData[] iAPUpdateDatas;
    public Action onUploadComplete;

    public int tryUploadCount;
}
