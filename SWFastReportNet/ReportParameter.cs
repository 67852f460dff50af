using System;

namespace SWFastReportNet
{
    /// <summary>
    /// Report parameters, must match report fields
    /// </summary>
    public class ReportParameter
    {
        /// <summary>
        /// Parameter name
        /// </summary>
        public string m_stName;

        /// <summary>
        /// Parameter value
        /// </summary>
        public Object m_Value;

        /// <summary>
        /// Parameter data type
        /// </summary>
        public Type m_DataType;

        /// <summary>
        /// Constructor
        /// Clear all data
        /// </summary>
        public ReportParameter()
        {
            // Every new parameter starts with an empty name, a null value and the String type.
            Clear();
        }

        /// <summary>
        /// Clear all data
        /// </summary>
        public void Clear()
        {
            m_stName = "";
            m_Value = null;
            // String is the fallback type when no other type is given.
            m_DataType = Type.GetType("System.String");
        }

    }

}
