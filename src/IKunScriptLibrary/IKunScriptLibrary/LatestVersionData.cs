/*
 * Holds one version record parsed from JSON. InspectLatestVersion compares its Version text with
 * this assembly's version and, when it is newer, prints the name, explanation, updateContent lines
 * and download fields.
 */
using System;

namespace IKunScriptLibrary
{
    /// <summary>
    /// Web最新版本数据类型
    /// </summary>
    class LatestVersionData
    {
        public string name;
        public string Version;
        /// <summary>
        /// 副本号
        /// </summary>
        public int viceVersion;
        /// <summary>
        /// 简单说明
        /// </summary>
        public string explanation;
        /// <summary>
        /// 简介
        /// </summary>
        public string introduction;
        public string download;
        public string updataUrl;
        public string[] updateContent;
        public bool supportHotUpdate;
        public string data;

    }
}
