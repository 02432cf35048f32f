/*
 * Wraps a single value, such as a scalar query result, and converts it on demand. Each conversion
 * treats null, and any value whose ToString is empty, as missing and returns a fallback;
 * DBNull.Value and "" are both treated this way. Otherwise each conversion calls the matching
 * Convert method, which throws when the value cannot be converted or is out of range.
 */
using System;
using System.Web;

namespace Dranovio.DBHelper
{
    public class Jobject
    {
        private Object o;

        public Jobject(Object o)
        {
            this.o = o;
        }

        public Object O
        {
            get
            {
                return o;
            }
            set
            {
                o = value;
            }
        }

        public override string ToString()
        {
            if (o != null && o.ToString() != "")
            {
                return o.ToString();
            }
            return "";
        }

        /// <summary>
        /// Convert.ToInt32 rounds doubles to the nearest integer, with ties going to the even one,
        /// so 3.7 becomes 4 and 2.5 becomes 2.
        /// </summary>
        public int ToInt()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToInt32(o);
            }
            return 0;
        }

        /// <summary>
        /// A missing value yields the current local time.
        /// </summary>
        public DateTime ToDateTime()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDateTime(o);
            }
            return DateTime.Now;
        }

        public string ToDateTime(string format)
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDateTime(o).ToString(format);
            }
            return DateTime.Now.ToString(format);
        }
        

        /// <summary>
        /// Values outside 0 to 255 throw OverflowException.
        /// </summary>
        public byte ToByte()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToByte(o);
            }
            return 0;
        }

        /// <summary>
        /// Strings must read "True" or "False", ignoring case. Any non-zero number becomes true.
        /// </summary>
        public bool ToBoolean()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToBoolean(o);
            }
            return false;
        }

        public double ToDouble()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDouble(o);
            }
            return 0;
        }

        public decimal ToDecimal()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDecimal(o);
            }
            return 0;
        }
    }


}
