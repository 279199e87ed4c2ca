namespace IKunScriptLibrary
{
    /// <summary>
    /// API方法：传入API参数，返回结果
    /// </summary>
    public delegate string IKunUserAPIMethod(string api);

    /// <summary>
    /// 接收日志
    /// </summary>
    public delegate string IKunReceiveLog(IKunExeStatus iKunExeStatus);
}
