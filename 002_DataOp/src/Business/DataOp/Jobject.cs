/*
 * Wraps one scalar value and converts it on demand with System.Convert. Each converter first
 * checks for null or an empty string form. DBNull.Value prints as empty, so both a missing row and
 * a database null give the fallback: "", false, 0 or the current time. Values that Convert cannot
 * handle, such as the string "abc" for ToInt, throw.
 */
namespace DataOp
{
    using System;

    public class Jobject
    {
        private object o;

        public Jobject(object o)
        {
            this.o = o;
        }

        public override string ToString()
        {
            if (o != null && o.ToString() != "")
            {
                return o.ToString();
            }
            return "";
        }

        public bool ToBoolean()
        {
            if (o != null && o.ToString() != "")
            {
                // Convert.ToBoolean accepts "True"/"False" strings and numbers, so 1 gives true
                // while the string "1" throws FormatException.
                return Convert.ToBoolean(this.o);
            }
            return false;
        }

        public byte ToByte()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToByte(this.o);
            }
            return 0;
        }

        public DateTime ToDateTime()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDateTime(this.o);
            }
            // An empty value yields the current local time, not DateTime.MinValue.
            return DateTime.Now;
        }

        public string ToDateTime(string format)
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDateTime(this.o).ToString(format);
            }
            return DateTime.Now.ToString(format);
        }

        public decimal ToDecimal()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDecimal(this.o);
            }
            return 0;
        }

        public double ToDouble()
        {
            if (o != null && o.ToString() != "")
            {
                return Convert.ToDouble(this.o);
            }
            return 0.0;
        }

        public int ToInt()
        {
            if (o != null && o.ToString() != "")
            {
                // A boxed double is rounded to even, so 2.5 gives 2 and 3.5 gives 4.
                return Convert.ToInt32(this.o);
            }
            return 0;
        }

        public object O
        {
            get
            {
                return this.o;
            }
            set
            {
                this.o = value;
            }
        }
    }
}
