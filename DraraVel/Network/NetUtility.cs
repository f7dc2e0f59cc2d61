/*
 * Collects helpers for a Unity networking layer. They cover text round trips for colors, vectors,
 * numbers and booleans, conversion of PCM audio samples between floats and 16-bit shorts, a
 * haversine distance, and JSON packets built on DataContractJsonSerializer. The core type is
 * PacketSerializer, which appends values in the machine's byte order to a growing byte list and
 * reads them back through a cursor over a cached array, so values must be read in the same order
 * and with the same types they were written. Strings, byte arrays and numeric arrays carry a
 * 4-byte length prefix, while scalars, vectors, quaternions and GPS points are written at a fixed
 * width. A one-byte type tag table lets mixed parameter lists be written and read back. BitState
 * and ByteHash build on the same conventions, packing named flags into a long and keyed bool,
 * float and int values into bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Mathf = UnityEngine.Mathf;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using Color = UnityEngine.Color;

using System.Runtime.InteropServices;

namespace DraraVel.Network
{
    public class NetUtility
    {
        #region GPS

        /// <summary>
        /// Plain latitude and longitude pair held as doubles; PacketSerializer writes it as two
        /// 8-byte doubles, with negative values folded above 180.
        /// </summary>
        public class GPSCoordinate
        {
            public double lat;
            public double lon;

            public GPSCoordinate()
            {
            }

            public GPSCoordinate(double _lat, double _lon)
            {
                lat = _lat;
                lon = _lon;
            }

            /// <summary>
            /// Compares both fields with exact double equality; a null argument throws
            /// NullReferenceException, unlike the static Compare below, which handles null.
            /// </summary>
            public bool equalTo(GPSCoordinate gps)
            {
                return (gps.lat == lat && gps.lon == lon);
            }

            /// <summary>
            /// Copies both fields from gps into this instance, so later changes to gps do not reach
            /// it.
            /// </summary>
            public void SetGPSCoordinates(GPSCoordinate gps)
            {
                lat = gps.lat;
                lon = gps.lon;
            }
        }

        /// <summary>
        /// Haversine distance in kilometres between two points given in degrees. Example: (0,0) to
        /// (0,1) gives a ≈ 0.0000762, sqrt ≈ 0.0087265, asin of that ≈ 0.0087266, and times 12742
        /// that is ≈ 111.19 km.
        /// </summary>
        public static double CalculateGreatCircleDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double p = 0.017453292519943295;    // Math.PI / 180
            // a is the haversine term: sin²(Δlat/2) written as (1 - cos Δlat)/2, plus cos lat1 ·
            // cos lat2 · sin²(Δlon/2) written the same way, so Asin(Sqrt(a)) is half the central
            // angle.
            double a = 0.5 - Math.Cos((lat2 - lat1) * p) / 2 + Math.Cos(lat1 * p) * Math.Cos(lat2 * p) * (1 - Math.Cos((lon2 - lon1) * p)) / 2;
            return 12742 * Math.Asin(Math.Sqrt(a)); // 2 * R; R = 6371 km
        }

        #endregion

        /// <summary>
        /// Native memcmp from the C runtime library msvcrt.dll, called with the Cdecl convention;
        /// the byte arrays are passed as pointers to their data, count is the number of leading
        /// bytes compared, and 0 means those bytes match.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        private static extern int memcmp(byte[] b1, byte[] b2, long count);

        /// <summary>
        /// Holds the Base64 text form of a value: each overload turns its argument into bytes, and
        /// the byte[] overload stores Convert.ToBase64String of them in Value.
        /// </summary>
        public class Base64EncodedString
        {
            public string Value;

            public void SetEncodedValue(string s)
            {
                // The string becomes bytes through Encoding.Default, so the stored text depends on
                // the runtime's default encoding.
                SetEncodedValue(Encoding.Default.GetBytes(s));
            }

            public void SetEncodedValue(int s)
            {
                // BitConverter emits the machine's native byte order, so 42 becomes 2A 00 00 00 on
                // a little-endian host and Value holds "KgAAAA==".
                SetEncodedValue(BitConverter.GetBytes(s));
            }

            public void SetEncodedValue(float s)
            {
                SetEncodedValue(BitConverter.GetBytes(s));
            }

            public void SetEncodedValue(double s)
            {
                SetEncodedValue(BitConverter.GetBytes(s));
            }

            public void SetEncodedValue(byte[] s)
            {
                Value = ConvertBytesToBase64EncodedString(s);
            }
        }

        #region Helper Functions

        /// <summary>
        /// Quaternion.Angle returns degrees and Mathf.Epsilon is the smallest positive float, so
        /// the result is true only when Unity reports the two rotations as zero degrees apart.
        /// </summary>
        public static bool Compare(Quaternion q1, Quaternion q2)
        {
            return Quaternion.Angle(q1, q2) < Mathf.Epsilon;
        }

        /// <summary>
        /// Two nulls compare equal and exactly one null compares unequal; otherwise both fields
        /// must match exactly.
        /// </summary>
        public static bool Compare(GPSCoordinate g1, GPSCoordinate g2)
        {
            if (g1 == null || g2 == null)
            {
                return (g1 == g2);
            }

            return (g1.lat == g2.lat && g1.lon == g2.lon);
        }

        /// <summary>
        /// The argument order is value, max, min. Clamp(15, 10, 0) returns 10 and Clamp(-3, 10, 0)
        /// returns 0; the min test runs second, so when both tests apply, min wins.
        /// </summary>
        public static T Clamp<T>(T value, T max, T min) where T : System.IComparable<T>
        {
            T result = value;
            if (value.CompareTo(max) > 0)
                result = max;
            if (value.CompareTo(min) < 0)
                result = min;
            return result;
        }

        /// <summary>
        /// A shape test only: true when the trimmed text starts with '&lt;' and ends with '&gt;'.
        /// For example "  &lt;a/&gt; " is a candidate, while "&lt;a", "" and null are not; nothing
        /// is parsed.
        /// </summary>
        public static bool IsStringXMLCandidate(string inStr)
        {
            if (string.IsNullOrEmpty(inStr))
            {
                return false;
            }

            string trimmed = inStr.Trim();
            if (trimmed.StartsWith("<") && trimmed.EndsWith(">"))
            {
                return true;
            }

            return false;
        }

        public static string ConvertBytesToBase64EncodedString(byte[] d)
        {
            return Convert.ToBase64String(d);
        }
        /// <summary>
        /// Convert.FromBase64String throws FormatException on text that is not valid Base64, and
        /// the exception is not caught here.
        /// </summary>
        public static byte[] ConvertBase64EncodedStringToBytes(string encodedString)
        {
            return Convert.FromBase64String(encodedString);
        }
        /// <summary>
        /// Decimal parse done by hand after trimming. Each non-minus character adds its digit as
        /// ret * 10 + digit, and any '-' makes the result negative. "-42" gives ret 4, then 42, and
        /// returns -42. Arithmetic is unchecked, so values beyond the int range wrap around.
        /// </summary>
        public static int ConvertToInt(string val)
        {
            val = val.Trim();
            int ret = 0;
            int numlen = val.Length;
            bool neg = false;
            for (int i = 0; i < numlen; i++)
            {
                if (val[i] == '-')
                {
                    neg = true;
                }
                else
                {
                    ret = ret * 10 + (val[i] - '0');
                }
            }

            if (neg)
            {
                return -ret;
            }

            return ret;
        }

        /// <summary>
        /// Text with an exponent goes to double.Parse with the invariant culture. Other text is
        /// built up digit by digit into a long, and the position of the dot becomes a decimal
        /// scale.
        /// </summary>
        public static double ConvertToDouble(string val)
        {
            val = val.Trim();
            if (val.IndexOfAny(new char[] { 'E', 'e' }) >= 0)
            {
                return double.Parse(val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
            }
            long l = 0;
            int numlen = val.Length;
            bool neg = false;

            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] == '-')
                {
                    neg = true;
                }
                else if (val[i] == '.')
                {
                    // numlen becomes the length up to and including the dot, so val.Length -
                    // numlen counts the digits after it.
                    numlen = i + 1;
                }
                else
                {
                    l = (l * 10) + (val[i] - '0');
                }
            }

            // The long is split into the low and middle 32-bit words of a decimal whose scale is
            // the number of fraction digits. "-2.50": l = 250, the dot is at index 2 so numlen is
            // 3, the scale is 5 - 3 = 2, the decimal is 2.50, and -2.5 is returned. Without a dot
            // the scale is 0; a scale above 28 makes the decimal constructor throw.
            double dl = (double)new decimal((int)l, (int)(l >> 32), 0, false, (byte)(val.Length - numlen));

            if (neg)
            {
                return -dl;
            }

            return dl;
        }

        public static string ConvertColorToString(Color c)
        {
            // Writes the four float channels as RGBA(r,g,b,a), the form ConvertStringToColor reads
            // back.
            return "RGBA(" + c.r.ToString() + "," + c.g.ToString() + "," + c.b.ToString() + "," + c.a.ToString() + ")";
        }

        /// <summary>
        /// Text before the first '(' is ignored, and the text up to the next ')' is split on
        /// commas. Without a '(' the result is Color.white; with fewer than three components,
        /// indexing temp throws IndexOutOfRangeException.
        /// </summary>
        public static Color ConvertStringToColor(string c)
        {
            Color color = Color.white;
            string[] split = c.Split('(');

            if (split.Length > 1)
            {
                string[] temp = (split[1].Split(')')[0]).Split(',');
                float r = (float)ConvertToDouble(temp[0]);
                float g = (float)ConvertToDouble(temp[1]);
                float b = (float)ConvertToDouble(temp[2]);
                // With only three components given, alpha defaults to 255.0f.
                float a = 255.0f;

                if (temp.Length > 3)
                {
                    a = (float)ConvertToDouble(temp[3]);
                }
                color = new Color(r, g, b, a);
            }
            return color;
        }

        public static string ConvertVector3ToString(Vector3 v)
        {
            // Produces (x,y,z) with no spaces, the form ConvertStringToVector3 reads back.
            return "(" + v.x.ToString() + "," + v.y.ToString() + "," + v.z.ToString() + ")";
        }

        /// <summary>
        /// Only the empty string yields Vector3.zero; a null argument passes the check and throws
        /// in Substring.
        /// </summary>
        public static Vector3 ConvertStringToVector3(string v)
        {
            Vector3 vector = Vector3.zero;
            if (v != "")
            {
                // Drops the first and last characters, taken as the parentheses: "(1.5,2,3)"
                // becomes "1.5,2,3", giving x 1.5, y 2 and z 3. Fewer than three parts throws
                // IndexOutOfRangeException.
                string[] temp = (v.Substring(1, v.Length - 2)).Split(',');
                float x = (float)ConvertToDouble(temp[0]);
                float y = (float)ConvertToDouble(temp[1]);
                float z = (float)ConvertToDouble(temp[2]);

                vector = new Vector3(x, y, z);
            }
            return vector;
        }

        public static string ConvertBoolToString(bool b)
        {
            string ret = "false";
            if (b)
            {
                ret = "true";
            }

            return ret;
        }

        /// <summary>
        /// Only "true", "True" and "TRUE" give true; every other spelling, such as "tRue" or "1",
        /// gives false.
        /// </summary>
        public static bool ConvertStringToBool(string b)
        {
            bool ret = false;
            if (b == "true" || b == "True" || b == "TRUE")
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Clamps to the 16-bit range before rounding so the cast cannot overflow; Math.Round uses
        /// banker's rounding, so 2.5f gives 2 and 3.5f gives 4.
        /// </summary>
        static short ConvertFloatToShort(float value)
        {
            // clamp float value to minimum or maximum of a 16 bit value
            if (value > 32767f)
                value = 32767f;
            else if (value < -32768f)
                value = -32768f;
            return (short)Math.Round(value);
        }

        /// <summary>
        /// Maps samples in [-1, 1] onto shorts by scaling by 32767 and truncating toward zero: 0.5
        /// gives 16383, 1.0 gives 32767, and 2.0 is clamped to 32767. Only the first input.Length
        /// entries of output are written.
        /// </summary>
        public static void ConvertFloatArrayToShortArray(float[] input, short[] output)
        {
            if (output.Length < input.Length)
                throw new System.ArgumentException("in: " + input.Length + ", out: " + output.Length);
            for (int i = 0; i < input.Length; i++)
                output[i] = (short)UnityEngine.Mathf.Clamp((int)(input[i] * 32767), -32768, 32767);
        }

        /// <summary>
        /// Reverses the scaling by dividing by 32767 over the first length entries, so 32767
        /// becomes 1.0 and -32768 lands slightly below -1.
        /// </summary>
        public static void ConvertShortArrayToFloatArray(short[] input, float[] output, int length)
        {
            if (output.Length < length || input.Length < length)
                throw new System.ArgumentException();
            for (int i = 0; i < length; i++)
                output[i] = input[i] / 32767f;
        }

        /// <summary>
        /// Converts the same way as ConvertFloatArrayToShortArray, and also reports whether any
        /// sample reaches minimumGain in magnitude.
        /// </summary>
        public static bool ConvertPCMArrayToShortArray(float[] input, short[] output, float minimumGain = 0.0f)
        {
            bool containsSound = false;

            int numSamples = input.Length;
            // numSamples / 32. With fewer than 32 samples this is 0, and the result is forced to
            // true below.
            int sampleFloor = numSamples >> 5;

            if (output.Length < numSamples)
                throw new System.ArgumentException("in: " + input.Length + ", out: " + output.Length);

            for (int i = 0; i < numSamples; i++)
            {
                float s = input[i];
                output[i] = (short)UnityEngine.Mathf.Clamp((int)(s * 32767), -32768, 32767);

                // With the default minimumGain of 0, any non-NaN sample passes, so the flag is set
                // for any ordinary non-empty input.
                if (Math.Abs(s) >= minimumGain) containsSound = true;
            }

            // Short buffers, including an empty one, always count as containing sound. For 20
            // samples sampleFloor is 0 and the answer is true; for 64 samples it is 2 and the gain
            // test decides.
            if (sampleFloor <= 0)
                containsSound = true;

            return containsSound;
        }

        /// <summary>
        /// Applies gainMultiplier in float, clamps to the 16-bit range, then scales by 1/32767.
        /// With gain 2, the sample 20000 becomes 40000, is clamped to 32767, and gives 1.0.
        /// </summary>
        public static void ConvertShortArrayToPCMArray(short[] input, float[] output, int length, float gainMultiplier = 1.0f)
        {
            if (output.Length < length || input.Length < length)
                throw new System.ArgumentException();
            for (int i = 0; i < length; i++)
            {
                // The clamp runs before the Int16 cast, so amplified values saturate instead of
                // wrapping.
                Int16 s = (Int16)Mathf.Clamp(input[i] * gainMultiplier, -32768f, 32767f);
                output[i] = s / 32767f;
            }
        }

        /// <summary>
        /// Both null counts as equal and exactly one null as unequal; otherwise the lengths must
        /// match before memcmp compares the bytes.
        /// </summary>
        public static bool ByteArrayCompare(byte[] b1, byte[] b2)
        {
            if (b1 == null && b2 == null)
            {
                return true;
            }

            if (b1 == null || b2 == null)
            {
                return false;
            }

            // The length test short-circuits, so memcmp only runs on arrays of equal length and
            // reads no further than either one.
            return (b1.Length == b2.Length && memcmp(b1, b2, b1.Length) == 0);
        }

        #endregion

        #region JSON

        /// <summary>
        /// Builds JSON text by concatenation using float.ToString(), for example {"x":1, "y":2,
        /// "z":3}.
        /// </summary>
        public static string Vector3toJSon(Vector3 v)
        {
            return "{\"x\":" + v.x.ToString() + ", \"y\":" + v.y.ToString() + ", \"z\":" + v.z.ToString() + "}";
        }

        public static string Vector2toJSon(Vector2 v)
        {
            return "{\"x\":" + v.x.ToString() + ", \"y\":" + v.y.ToString() + "}";
        }

        public static string QuaterniontoJSon(Quaternion q)
        {
            return "{\"x\":" + q.x.ToString() + ", \"y\":" + q.y.ToString() + ", \"z\":" + q.z.ToString() + ", \"w\":" + q.w.ToString() + "}";
        }

        /// <summary>
        /// Turns a parenthesised, comma-separated string into a JSON object. Every '(' and ')' is
        /// dropped and the parts are pasted in as they are, spaces included: "(1, 2, 3)" gives
        /// {"x":1,"y": 2,"z": 3}. The parts are not checked to be numbers.
        /// </summary>
        public static string Vector3toJSon(string v)
        {
            string json = "";
            try
            {
                v = v.Replace("(", "");
                v = v.Replace(")", "");

                string[] s = v.Split(',');
                // With fewer than three parts, s[2] throws; the empty catch leaves json empty and
                // the method returns {}. Extra parts are ignored.
                json = string.Format("\"x\":{0},\"y\":{1},\"z\":{2}",
                    s[0], s[1], s[2]);
            }
            catch (Exception)
            {
            }
            return "{" + json + "}";

        }

        /// <summary>
        /// Same pattern as the string overload of Vector3toJSon, with two parts; fewer than two
        /// gives {}.
        /// </summary>
        public static string Vector2toJSon(string v)
        {
            string json = "";
            try
            {
                v = v.Replace("(", "");
                v = v.Replace(")", "");

                string[] s = v.Split(',');
                json = string.Format("\"x\":{0},\"y\":{1}",
                    s[0], s[1]);
            }
            catch (Exception)
            {
            }
            return "{" + json + "}";
        }

        /// <summary>
        /// Same pattern with four parts mapped to x, y, z and w; fewer than four gives {}.
        /// </summary>
        public static string QuaterniontoJSon(string q)
        {
            string json = "";
            try
            {
                q = q.Replace("(", "");
                q = q.Replace(")", "");

                string[] s = q.Split(',');
                json = string.Format("\"x\":{0},\"y\":{1},\"z\":{2},\"w\":{3}",
                    s[0], s[1], s[2], s[3]);
            }
            catch (Exception)
            {
            }
            return "{" + json + "}";
        }

        #region JSON Helper Objects

        /// <summary>
        /// Common base for JSON packets, so PacketSerializer.Serialize&lt;T&gt; can accept any of
        /// them and write the text returned by Serialize.
        /// </summary>
        [DataContract]
        public abstract class JSONBase
        {
            public abstract string Serialize();
        }

        /// <summary>
        /// Self-referencing generic: T is the concrete packet type, which lets the static
        /// Deserialize return it typed and Serialize build a serializer for it. Under
        /// [DataContract], only members marked [DataMember] in the derived class take part in the
        /// JSON.
        /// </summary>
        [DataContract]
        public class BaseJSONPacket<T> : JSONBase where T : BaseJSONPacket<T>, new()
        {
            /// <summary>
            /// Decodes packetJson as UTF-8 and reads a T. Any failure, including malformed JSON,
            /// yields null, and so does a result that is not a T.
            /// </summary>
            public static T Deserialize(string packetJson)
            {
                try
                {
                    // new T().GetType() is exactly typeof(T), since a freshly constructed T has T
                    // as its runtime type.
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(new T().GetType());

                    MemoryStream serializationMemoryStream =
                        new MemoryStream(Encoding.UTF8.GetBytes(packetJson));
                    T Data = serializer.ReadObject(serializationMemoryStream) as T;
                    serializationMemoryStream.Close();
                    return Data;
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// Encodes the JSON text from Serialize with Encoding.Default.
            /// </summary>
            public byte[] SerializeForNetwork()
            {
                string sData = Serialize();
                return Encoding.Default.GetBytes(sData);
            }

            /// <summary>
            /// Writes this object into memory with a serializer for T, rewinds the stream, and
            /// reads the whole output back as text.
            /// </summary>
            override public string Serialize()
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                MemoryStream serializationMemoryStream = new MemoryStream();

                serializer.WriteObject(serializationMemoryStream, this);
                // Without rewinding to 0, the reader would start at the end of the written data
                // and return an empty string.
                serializationMemoryStream.Position = 0;
                string jsonData = new StreamReader(serializationMemoryStream).ReadToEnd();
                serializationMemoryStream.Close();
                return jsonData;
            }
        }
        #endregion

        #endregion

        #region Packet Serializer

        /// <summary>
        /// Binary writer and reader in one object. The Serialize overloads append to byteStream;
        /// the Deserialize methods read from ByteArray at index and advance it. Reads must follow
        /// the same order and types as the writes, since nothing in the stream marks a type except
        /// the tag SerializeWithTypeIndex adds.
        /// </summary>
        public class PacketSerializer : IDisposable
        {
            /// <summary>
            /// Write buffer. Init and the ByteArray setter replace it with a copy of the given
            /// bytes, so later writes append after that data.
            /// </summary>
            List<byte> byteStream = new List<byte>();
            /// <summary>
            /// This list and the next three are scratch lists reused by the private GetBytes
            /// helpers, sized for a GPS pair (16 bytes), Vector2 (8), Vector3 (12) and Quaternion
            /// (16). Each helper clears its list before filling it and returns a copy.
            /// </summary>
            List<byte> gpsbytes = new List<byte>(16);
            List<byte> v2bytes = new List<byte>(8);
            List<byte> v3bytes = new List<byte>(12);
            List<byte> qbytes = new List<byte>(16);
            /// <summary>
            /// Cached array of byteStream, rebuilt by the ByteArray getter when the counts differ;
            /// the next property reads this field directly.
            /// </summary>
            private byte[] byteArray;
            /// <summary>
            /// Read cursor into byteArray, moved forward by each Deserialize call by the number of
            /// bytes it consumed.
            /// </summary>
            private int index;

            /// <summary>
            /// Disposing only clears the buffers and the cursor; no unmanaged resource is held.
            /// </summary>
            public void Dispose()
            {
                Clear();
            }

            public PacketSerializer()
            {
            }

            public PacketSerializer(byte[] ByteArray)
            {
                Init(ByteArray);
            }

            /// <summary>
            /// Keeps the given array as the read source and copies it into byteStream. The cursor
            /// is not reset here, unlike in the ByteArray setter. A null array makes the List
            /// constructor throw ArgumentNullException.
            /// </summary>
            public void Init(byte[] ByteArray)
            {
                byteArray = ByteArray;
                byteStream = new List<byte>(ByteArray);
            }

            /// <summary>
            /// With base64Encode set, the Base64 text of the buffer is returned as Encoding.Default
            /// bytes instead of the raw buffer.
            /// </summary>
            public byte[] GetBytes(bool base64Encode = false)
            {
                if (base64Encode)
                {
                    return Encoding.Default.GetBytes(ConvertBytesToBase64EncodedString(ByteArray));
                }

                return ByteArray;
            }

            /// <summary>
            /// Each SerializeData overload writes a single value into a fresh serializer and
            /// returns its bytes, so scalars get no prefix. SerializeData(1.5) returns 8 bytes, and
            /// SerializeData("ab") returns 4 length bytes plus 2.
            /// </summary>
            public static byte[] SerializeData(double data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(bool data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(Vector2 data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(Vector3 data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(string data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(byte data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(byte[] data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(Quaternion data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(float data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(short data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(int data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(long data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }
            public static byte[] SerializeData(ulong data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(int[] data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }
            public static byte[] SerializeData(long[] data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            public static byte[] SerializeData(float[] data)
            {
                PacketSerializer bytePacket = new PacketSerializer();
                bytePacket.Serialize(data);
                return bytePacket.ByteArray;
            }

            /// <summary>
            /// Reads one value of type T from the start of data. The tests run one after another
            /// and at most one matches; for a type none of them names, such as GPSCoordinate, the
            /// result is default(T). A read failure returns that reader's fallback value instead of
            /// throwing.
            /// </summary>
            public static T DeserializeData<T>(byte[] data)
            {
                T t = default(T);
                using (PacketSerializer bytePacket = new PacketSerializer())
                {
                    bytePacket.Init(data);
                    if (typeof(T) == typeof(double))
                    {
                        t = (T)((object)bytePacket.DeserializeDouble());
                    }
                    if (typeof(T) == typeof(bool))
                    {
                        t = (T)((object)bytePacket.DeserializeBool());
                    }
                    if (typeof(T) == typeof(Vector2))
                    {
                        t = (T)((object)bytePacket.DeserializeVector2());
                    }
                    if (typeof(T) == typeof(Vector3))
                    {
                        t = (T)((object)bytePacket.DeserializeVector3());
                    }
                    if (typeof(T) == typeof(string))
                    {
                        t = (T)((object)bytePacket.DeserializeString());
                    }
                    if (typeof(T) == typeof(byte))
                    {
                        t = (T)((object)bytePacket.DeserializeByte());
                    }
                    if (typeof(T) == typeof(byte[]))
                    {
                        t = (T)((object)bytePacket.DeserializeByteArray());
                    }
                    if (typeof(T) == typeof(Quaternion))
                    {
                        t = (T)((object)bytePacket.DeserializeQuaternion());
                    }
                    if (typeof(T) == typeof(float))
                    {
                        t = (T)((object)bytePacket.DeserializeFloat());
                    }
                    if (typeof(T) == typeof(short))
                    {
                        t = (T)((object)bytePacket.DeserializeShort());
                    }
                    if (typeof(T) == typeof(int))
                    {
                        t = (T)((object)bytePacket.DeserializeInt());
                    }
                    if (typeof(T) == typeof(long))
                    {
                        t = (T)((object)bytePacket.DeserializeLong());
                    }
                    if (typeof(T) == typeof(ulong))
                    {
                        t = (T)((object)bytePacket.DeserializeuLong());
                    }
                    if (typeof(T) == typeof(int[]))
                    {
                        t = (T)((object)bytePacket.DeserializeIntArray());
                    }
                    if (typeof(T) == typeof(long[]))
                    {
                        t = (T)((object)bytePacket.DeserializeLongArray());
                    }
                    if (typeof(T) == typeof(float[]))
                    {
                        t = (T)((object)bytePacket.DeserializeFloatArray());
                    }
                    if (typeof(T) == typeof(NetUUID))
                    {
                        t = (T)((object)bytePacket.DeserializeNetUUID());
                    }                    
                    if (typeof(T) == typeof(System.Guid))
                    {
                        t = (T)((object)bytePacket.DeserializeGuid());
                    }
                }

                return t;
            }

            /// <summary>
            /// Runs BinaryFormatter over the whole object graph; null gives null. Every type in the
            /// graph must be marked serializable, or Serialize throws SerializationException.
            /// </summary>
            public static byte[] SerializeObjectToByteArray(object obj)
            {
                if (obj == null)
                {
                    return null;
                }

                BinaryFormatter binForm = new BinaryFormatter();
                using (MemoryStream memStream = new MemoryStream())
                {
                    binForm.Serialize(memStream, obj);
                    return memStream.ToArray();
                }
            }

            /// <summary>
            /// Copies the bytes into a MemoryStream and rewinds it so BinaryFormatter reads from
            /// the start; null gives default(T). Every type named in the stream passes through
            /// PacketTypeBinder, and a rejected type reaches the caller as a
            /// SerializationException.
            /// </summary>
            public static T Deserialize<T>(byte[] byteArray)
            {
                if (byteArray == null)
                {
                    return default(T);
                }
                using (var memStream = new MemoryStream())
                {
                    var binForm = new BinaryFormatter { Binder = new PacketTypeBinder() };
                    memStream.Write(byteArray, 0, byteArray.Length);
                    memStream.Seek(0, SeekOrigin.Begin);

                    return (T)binForm.Deserialize(memStream);
                }
            }

            /// <summary>
            /// Bytes from a peer name the types they hold: only the runtime's own types and this
            /// program's are made, so a packet can build no other object graph.
            /// </summary>
            private sealed class PacketTypeBinder : SerializationBinder
            {
                public override Type BindToType(string assemblyName, string typeName)
                {
                    // Builds an assembly-qualified name. Type.GetType returns null when it cannot
                    // resolve the name, and that case is rejected the same way as a disallowed
                    // type.
                    Type type = Type.GetType(typeName + ", " + assemblyName);
                    // Delegate types are refused even when they come from the core library; any
                    // other type must come from the assembly that defines object or the one that
                    // defines PacketSerializer.
                    if (type == null || typeof(Delegate).IsAssignableFrom(type) || (type.Assembly != typeof(object).Assembly && type.Assembly != typeof(PacketSerializer).Assembly))
                    {
                        throw new SerializationException("A packet may not hold a " + typeName);
                    }
                    return type;
                }
            }

            /// <summary>
            /// Writes pairs in order: each key as a length-prefixed UTF-8 string, then the
            /// BinaryFormatter bytes of the matching value as a length-prefixed byte array. keys
            /// and values are matched by position, and a values array shorter than keys throws
            /// IndexOutOfRangeException.
            /// </summary>
            public static byte[] SerializeKeyValueHash(string[] keys, object[] values)
            {
                using (var bytePacket = new PacketSerializer())
                {
                    int i = 0;
                    foreach (string key in keys)
                    {
                        bytePacket.Serialize(key);
                        // A null value yields a null array, for which Serialize(byte[]) appends
                        // nothing, not even a length.
                        bytePacket.Serialize(SerializeObjectToByteArray(values[i++]));
                    }
                    return bytePacket.ByteArray;
                }
            }

            /// <summary>
            /// Reads key/value pairs until the cursor reaches the end; a repeated key keeps its
            /// last value. props must not be null.
            /// </summary>
            public static Dictionary<string, object> DeSerializeKeyValueHash(byte[] props)
            {
                using (var bytePacket = new PacketSerializer(props))
                {
                    var returnVal = new Dictionary<string, object>();
                    while (bytePacket.next)
                    {
                        string key = bytePacket.DeserializeString();
                        object value = Deserialize<object>(bytePacket.DeserializeByteArray());
                        returnVal[key] = value;
                    }
                    return returnVal;
                }
            }

            #region Serialize/Deserialize By Type

            /// <summary>
            /// Eight bytes in native order; DeserializeDouble reads the same eight bytes back.
            /// </summary>
            public void Serialize(double d)
            {
                byteStream.AddRange(BitConverter.GetBytes(d));
            }

            /// <summary>
            /// Reads 8 bytes at the cursor. When fewer than 8 remain, BitConverter throws before
            /// the cursor moves, and 0 is returned.
            /// </summary>
            public double DeserializeDouble()
            {
                try
                {
                    double value = BitConverter.ToDouble(ByteArray, index); index += 8;
                    return value;
                }
                catch (Exception e)
                {
                    return 0.0f;
                }
            }

            /// <summary>
            /// BitConverter writes a bool as a single byte, 1 or 0.
            /// </summary>
            public void Serialize(bool b)
            {
                byteStream.AddRange(BitConverter.GetBytes(b));
            }

            /// <summary>
            /// Any nonzero byte reads as true; at the end of the buffer the result is false and the
            /// cursor does not move.
            /// </summary>
            public bool DeserializeBool()
            {
                try
                {
                    bool value = BitConverter.ToBoolean(ByteArray, index); index += 1;
                    return value;
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            /// <summary>
            /// Writes x then y as 4-byte floats, 8 bytes in all.
            /// </summary>
            public void Serialize(Vector2 v)
            {
                byteStream.AddRange(GetBytes(v));
            }
            /// <summary>
            /// Reads x then y. If y is missing after x was read, the cursor has already moved 4
            /// bytes and Vector2.zero is returned.
            /// </summary>
            public Vector2 DeserializeVector2()
            {
                try
                {
                    Vector2 v = new Vector2();
                    v.x = BitConverter.ToSingle(ByteArray, index); index += 4;
                    v.y = BitConverter.ToSingle(ByteArray, index); index += 4;

                    return v;
                }
                catch (Exception e)
                {
                    return Vector2.zero;
                }
            }

            /// <summary>
            /// Writes x, y and z as 4-byte floats, 12 bytes in all.
            /// </summary>
            public void Serialize(UnityEngine.Vector3 v)
            {
                byteStream.AddRange(GetBytes(v));
            }

            public Vector3 DeserializeVector3()
            {
                try
                {
                    Vector3 v = new Vector3();
                    v.x = BitConverter.ToSingle(ByteArray, index); index += 4;
                    v.y = BitConverter.ToSingle(ByteArray, index); index += 4;
                    v.z = BitConverter.ToSingle(ByteArray, index); index += 4;
                    return v;
                }
                catch (Exception e)
                {
                    return Vector3.zero;
                }
            }

            /// <summary>
            /// Static reader for a Vector3 at the start of b, with its own local cursor. It touches
            /// no serializer state and gives Vector3.zero when b is null or holds fewer than 12
            /// bytes.
            /// </summary>
            public static Vector3 DeserializeVector3ByteArray(byte[] b)
            {
                try
                {
                    Vector3 v = new Vector3();
                    int index = 0;
                    v.x = BitConverter.ToSingle(b, index); index += 4;
                    v.y = BitConverter.ToSingle(b, index); index += 4;
                    v.z = BitConverter.ToSingle(b, index); index += 4;
                    return v;
                }
                catch (Exception e)
                {
                    return Vector3.zero;
                }
            }

            /// <summary>
            /// Writes the type's ToString() form, namespace plus name without the assembly, as a
            /// length-prefixed string.
            /// </summary>
            public void Serialize(Type t)
            {
                string stype = t.ToString();
                Serialize(stype);
            }

            /// <summary>
            /// Type.GetType with a name lacking an assembly finds only types in the calling
            /// assembly or the core library and returns null otherwise; exceptions also map to
            /// null.
            /// </summary>
            public Type DeserializeType()
            {
                try
                {
                    return Type.GetType(DeserializeString());
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            public void Serialize(string s)
            {
                // UTF-8, so characters above code point 255 keep their value; the length is in bytes.
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                // The 4-byte length comes first so DeserializeString knows how many bytes follow:
                // "hé" is 3 UTF-8 bytes, giving 03 00 00 00 then 68 C3 A9 on a little-endian host.
                byteStream.AddRange(BitConverter.GetBytes(bytes.Length));
                byteStream.AddRange(bytes);
            }

            /// <summary>
            /// Reads the 4-byte length, then that many UTF-8 bytes. A missing prefix returns ""
            /// without moving the cursor; a negative length, or one that runs past the end, returns
            /// "" after the cursor has already moved 4 bytes.
            /// </summary>
            public string DeserializeString()
            {
                try
                {
                    int strLen = BitConverter.ToInt32(ByteArray, index); index += 4;
                    string s = Encoding.UTF8.GetString(ByteArray, index, strLen); index += strLen;

                    return s;
                }
                catch (Exception e)
                {
                    return "";
                }
            }

            public void Serialize(byte b)
            {
                byteStream.Add(b);
            }

            /// <summary>
            /// Returns 0 at the end of the buffer without moving the cursor, so a 0 byte and a
            /// missing byte look the same to the caller.
            /// </summary>
            public byte DeserializeByte()
            {
                try
                {
                    byte value = ByteArray[index]; index += 1;
                    return value;
                }
                catch (Exception e)
                {
                    return 0;
                }
            }

            /// <summary>
            /// Length-prefixed: a 4-byte count, then the bytes. A null array writes nothing, not
            /// even a zero length.
            /// </summary>
            public void Serialize(byte[] b)
            {
                if (b == null)
                {
                    return;
                }
                byteStream.AddRange(BitConverter.GetBytes(b.Length));
                byteStream.AddRange(b);
            }

            /// <summary>
            /// Reads the count, then copies byte by byte. A negative count, or one that runs past
            /// the end, throws inside the try and gives null; in the second case the cursor has
            /// already moved over the prefix and over the bytes copied so far.
            /// </summary>
            public byte[] DeserializeByteArray()
            {
                try
                {
                    int arrayLen = BitConverter.ToInt32(ByteArray, index); index += 4;
                    byte[] b = new byte[arrayLen];
                    for (int i = 0; i < arrayLen; i++)
                    {
                        b[i] = ByteArray[index]; index += 1;
                    }
                    return b;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            /// <summary>
            /// Uses the same count-plus-bytes layout as Serialize(byte[]), so DeserializeNetUUID
            /// reads it back through DeserializeByteArray. When ToByteArray returns null, nothing
            /// is written.
            /// </summary>
            public void Serialize(NetUUID NID)
            {
                byte[] bytes = NID.ToByteArray();
                if (bytes == null)
                {
                    return;
                }
                byteStream.AddRange(BitConverter.GetBytes(bytes.Length));
                byteStream.AddRange(bytes);
            }

            /// <summary>
            /// A null byte array maps to null, and any exception from the NetUUID constructor is
            /// caught and also gives null.
            /// </summary>
            public NetUUID DeserializeNetUUID()
            {
                try
                {
                    byte[] b = (byte[])DeserializeByteArray();
                    if (b == null)
                    {
                        return null;
                    }

                    return new NetUUID(b);
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// Writes the 16 Guid bytes with a 4-byte count of 16 in front, 20 bytes in all.
            /// </summary>
            public void Serialize(System.Guid guid)
            {
                byte[] guidBytes = guid.ToByteArray();
                byteStream.AddRange(BitConverter.GetBytes(guidBytes.Length));
                byteStream.AddRange(guidBytes);
            }

            public System.Guid DeserializeGuid()
            {
                try
                {
                    byte[] guidBytes = (byte[])DeserializeByteArray();

                    // The Guid constructor needs exactly 16 bytes; any other count, or a null
                    // array, throws and is returned as Guid.Empty.
                    return new System.Guid(guidBytes);
                }
                catch (Exception e)
                {
                    return Guid.Empty;
                }
            }

            /// <summary>
            /// Writes x, y, z and w as 4-byte floats, 16 bytes in all.
            /// </summary>
            public void Serialize(Quaternion q)
            {
                byteStream.AddRange(GetBytes(q));
            }
            /// <summary>
            /// Reads x, y, z and w in that order; a short buffer gives Quaternion.identity, not a
            /// zero quaternion.
            /// </summary>
            public Quaternion DeserializeQuaternion()
            {
                try
                {
                    Quaternion q = new Quaternion();
                    q.x = BitConverter.ToSingle(ByteArray, index); index += 4;
                    q.y = BitConverter.ToSingle(ByteArray, index); index += 4;
                    q.z = BitConverter.ToSingle(ByteArray, index); index += 4;
                    q.w = BitConverter.ToSingle(ByteArray, index); index += 4;
                    return q;
                }
                catch (Exception e)
                {
                    return Quaternion.identity;
                }
            }

            /// <summary>
            /// Four bytes in native order, read back by DeserializeFloat.
            /// </summary>
            public void Serialize(float f)
            {
                byteStream.AddRange(BitConverter.GetBytes(f));
            }

            /// <summary>
            /// Returns 0 when fewer than 4 bytes remain, without moving the cursor.
            /// </summary>
            public float DeserializeFloat()
            {
                try
                {
                    float value = BitConverter.ToSingle(ByteArray, index); index += 4;
                    return value;
                }
                catch (Exception e)
                {
                    return 0.0f;
                }
            }

            /// <summary>
            /// Two bytes in native order; the int, long and ulong writers below follow the same
            /// pattern with 4, 8 and 8 bytes.
            /// </summary>
            public void Serialize(short i)
            {
                byteStream.AddRange(BitConverter.GetBytes(i));
            }

            /// <summary>
            /// Like the other fixed-width readers, a value that does not fit in the remaining bytes
            /// returns 0 and leaves the cursor in place.
            /// </summary>
            public short DeserializeShort()
            {
                try
                {
                    short value = BitConverter.ToInt16(ByteArray, index); index += 2;
                    return value;
                }
                catch (Exception e)
                {

                    return 0;
                }
            }

            public void Serialize(int i)
            {
                byteStream.AddRange(BitConverter.GetBytes(i));
            }

            public int DeserializeInt()
            {
                try
                {
                    int value = BitConverter.ToInt32(ByteArray, index); index += 4;
                    return value;
                }
                catch (Exception e)
                {

                    return 0;
                }
            }

            public void Serialize(long i)
            {
                byteStream.AddRange(BitConverter.GetBytes(i));
            }

            public long DeserializeLong()
            {
                try
                {
                    long value = BitConverter.ToInt64(ByteArray, index); index += 8;
                    return value;
                }
                catch (Exception e)
                {

                    return 0;
                }
            }

            public void Serialize(ulong i)
            {
                byteStream.AddRange(BitConverter.GetBytes(i));
            }

            public ulong DeserializeuLong()
            {
                try
                {
                    ulong value = BitConverter.ToUInt64(ByteArray, index); index += 8;
                    return value;
                }
                catch (Exception e)
                {

                    return 0;
                }
            }

            /// <summary>
            /// Packs the elements as 4-byte ints and writes them as one byte array, so the prefix
            /// counts bytes, not elements: {1, 2} gives a prefix of 8 followed by 8 bytes.
            /// </summary>
            public void Serialize(int[] f)
            {
                int arrayLength = f.Length;
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < arrayLength; ++i)
                {
                    bytes.AddRange(BitConverter.GetBytes(f[i]));
                }
                Serialize(bytes.ToArray());
            }

            /// <summary>
            /// The element count is the byte count divided by 4. BlockCopy copies the full byte
            /// count, so a byte count that is not a multiple of 4 throws and the result is null; a
            /// null inner array also gives null.
            /// </summary>
            public int[] DeserializeIntArray()
            {
                try
                {
                    byte[] bytes = (byte[])DeserializeByteArray();
                    int[] array = new int[bytes.Length / 4];
                    Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
                    return array;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            /// <summary>
            /// Same layout with 8 bytes per element, so three longs give a prefix of 24.
            /// </summary>
            public void Serialize(long[] f)
            {
                int arrayLength = f.Length;
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < arrayLength; ++i)
                {
                    bytes.AddRange(BitConverter.GetBytes(f[i]));
                }
                Serialize(bytes.ToArray());
            }

            /// <summary>
            /// Allocates byte count / 8 elements; a byte count not divisible by 8 throws inside the
            /// try and gives null.
            /// </summary>
            public long[] DeserializeLongArray()
            {
                try
                {
                    byte[] bytes = (byte[])DeserializeByteArray();
                    long[] array = new long[bytes.Length / 8];
                    Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
                    return array;
                }
                catch (Exception e)
                {
                    return null;
                }
            }



            /// <summary>
            /// Same layout as the int array, with 4-byte floats.
            /// </summary>
            public void Serialize(float[] f)
            {
                int arrayLength = f.Length;
                List<byte> bytes = new List<byte>();
                for (int i = 0; i < arrayLength; ++i)
                {
                    bytes.AddRange(BitConverter.GetBytes(f[i]));
                }
                Serialize(bytes.ToArray());
            }

            /// <summary>
            /// Allocates byte count / 4 elements; a byte count not divisible by 4, or a null inner
            /// array, gives null.
            /// </summary>
            public float[] DeserializeFloatArray()
            {
                try
                {
                    byte[] bytes = (byte[])DeserializeByteArray();
                    float[] array = new float[bytes.Length / 4];
                    Buffer.BlockCopy(bytes, 0, array, 0, bytes.Length);
                    return array;
                }
                catch (Exception e)
                {
                    return null;
                }
            }

            /// <summary>
            /// Writes 16 bytes through GetBytes(GPSCoordinate), which folds negative values above
            /// 180 so that DeserializeGPSCoordinate can restore the sign.
            /// </summary>
            public void Serialize(GPSCoordinate c)
            {
                byteStream.AddRange(GetBytes(c));
            }

            /// <summary>
            /// Reads two doubles and unfolds them: 213.9 becomes -(213.9 - 180) = -33.9, while
            /// exactly 180 stays positive. A short buffer gives a coordinate of (0, 0).
            /// </summary>
            public GPSCoordinate DeserializeGPSCoordinate()
            {
                try
                {
                    GPSCoordinate c = new GPSCoordinate();

                    c.lat = BitConverter.ToDouble(ByteArray, index); index += 8;
                    c.lon = BitConverter.ToDouble(ByteArray, index); index += 8;

                    // Any stored value above 180 is treated as a folded negative, since the writer
                    // only produces such values from negative inputs within the usual coordinate
                    // ranges.
                    if (c.lat > 180)
                    {
                        c.lat = -(c.lat - 180);
                    }

                    if (c.lon > 180)
                    {
                        c.lon = -(c.lon - 180);
                    }

                    return c;
                }
                catch (Exception e)
                {
                    return new GPSCoordinate();
                }
            }


            /// <summary>
            /// Writes the packet's JSON text as a length-prefixed UTF-8 string, which
            /// DeserializeBaseJSONPacket&lt;T&gt; reads back.
            /// </summary>
            public void Serialize<T>(T p) where T : JSONBase
            {
                Serialize(p.Serialize());
            }

            /// <summary>
            /// Reads one length-prefixed string and parses it as JSON for T; any failure gives
            /// null. The result is typed as JSONBase, so callers cast it to T.
            /// </summary>
            public JSONBase DeserializeBaseJSONPacket<T>() where T : BaseJSONPacket<T>, new()
            {
                try
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(new T().GetType());

                    MemoryStream serializationMemoryStream =
                        new MemoryStream(Encoding.UTF8.GetBytes(DeserializeString()));
                    T Data = serializer.ReadObject(serializationMemoryStream) as T;
                    serializationMemoryStream.Close();

                    return Data;
                }
                catch (Exception e)
                {
                    return null;
                }
            }
            #endregion

            #region Yet Another Serializer / Deserializer

            /// <summary>
            /// Instance form of DeserializeData&lt;T&gt;: reads one value of type T at the current
            /// cursor and advances it. A type no test names returns default(T) without moving the
            /// cursor.
            /// </summary>
            public T Deserialize<T>()
            {
                T t = default(T);

                if (typeof(T) == typeof(double))
                {
                    t = (T)((object)DeserializeDouble());
                }
                if (typeof(T) == typeof(bool))
                {
                    t = (T)((object)DeserializeBool());
                }
                if (typeof(T) == typeof(Vector2))
                {
                    t = (T)((object)DeserializeVector2());
                }
                if (typeof(T) == typeof(Vector3))
                {
                    t = (T)((object)DeserializeVector3());
                }
                if (typeof(T) == typeof(string))
                {
                    t = (T)((object)DeserializeString());
                }
                if (typeof(T) == typeof(byte))
                {
                    t = (T)((object)DeserializeByte());
                }
                if (typeof(T) == typeof(byte[]))
                {
                    t = (T)((object)DeserializeByteArray());
                }
                if (typeof(T) == typeof(Quaternion))
                {
                    t = (T)((object)DeserializeQuaternion());
                }
                if (typeof(T) == typeof(float))
                {
                    t = (T)((object)DeserializeFloat());
                }
                if (typeof(T) == typeof(short))
                {
                    t = (T)((object)DeserializeShort());
                }
                if (typeof(T) == typeof(int))
                {
                    t = (T)((object)DeserializeInt());
                }
                if (typeof(T) == typeof(long))
                {
                    t = (T)((object)DeserializeLong());
                }
                if (typeof(T) == typeof(ulong))
                {
                    t = (T)((object)DeserializeuLong());
                }
                if (typeof(T) == typeof(int[]))
                {
                    t = (T)((object)DeserializeIntArray());
                }
                if (typeof(T) == typeof(long[]))
                {
                    t = (T)((object)DeserializeLongArray());
                }
                if (typeof(T) == typeof(float[]))
                {
                    t = (T)((object)DeserializeFloatArray());
                }
                if (typeof(T) == typeof(NetUUID))
                {
                    t = (T)((object)DeserializeNetUUID());
                }                
                if (typeof(T) == typeof(System.Guid))
                {
                    t = (T)((object)DeserializeGuid());
                }

                return t;
            }

            /// <summary>
            /// Writes a one-byte type tag from GetFieldTypeIndex, then the value through the
            /// matching overload, so DeserializeByTypeIndex can read it back without knowing the
            /// type in advance. A type outside these branches writes only its tag, which is 0 for
            /// types the table lacks; a null o throws at GetType.
            /// </summary>
            public void SerializeWithTypeIndex(object o)
            {
                Type t = o.GetType();
                byte typeIndex = GetFieldTypeIndex((o).GetType());
                Serialize(typeIndex);

                if (t == typeof(bool))
                {
                    Serialize((bool)o);
                }
                else if (t == typeof(byte))
                {
                    Serialize((byte)o);
                }
                else if (t == typeof(byte[]))
                {
                    Serialize((byte[])o);
                }
                else if (t == typeof(short))
                {
                    Serialize((short)o);
                }
                else if (t == typeof(int))
                {
                    Serialize((int)o);
                }
                else if (t == typeof(int[]))
                {
                    Serialize((int[])o);
                }
                else if (t == typeof(long))
                {
                    Serialize((long)o);
                }
                else if (t == typeof(ulong))
                {
                    Serialize((ulong)o);
                }
                else if (t == typeof(long[]))
                {
                    Serialize((long[])o);
                }
                else if (t == typeof(float))
                {
                    Serialize((float)o);
                }
                else if (t == typeof(float[]))
                {
                    Serialize((float[])o);
                }
                else if (t == typeof(double))
                {
                    Serialize((double)o);
                }
                else if (t == typeof(string))
                {
                    Serialize((string)o);
                }
                else if (t == typeof(Vector2))
                {
                    Serialize((Vector2)o);
                }
                else if (t == typeof(Vector3))
                {
                    Serialize((Vector3)o);
                }
                else if (t == typeof(Quaternion))
                {
                    Serialize((Quaternion)o);
                }
                else if (t == typeof(NetUUID))
                {
                    Serialize((NetUUID)o);
                }
                else if (t == typeof(System.Guid))
                {
                    Serialize((System.Guid)o);
                }  
            }

            public object DeserializeByTypeIndex()
            {
                // Reads the tag byte and maps it to a type. GetFieldType maps 0 and any unknown
                // tag to int, so such a tag is followed by a 4-byte int read.
                Type tType = GetFieldType(DeserializeByte());


                // Stays null for tagged types that have no branch here, such as short[] and
                // double[].
                object retVal = null;
                if (tType == typeof(double))
                {
                    retVal = DeserializeDouble();
                }
                if (tType == typeof(bool))
                {
                    retVal = DeserializeBool();
                }
                if (tType == typeof(Vector2))
                {
                    retVal = DeserializeVector2();
                }
                if (tType == typeof(Vector3))
                {
                    retVal = DeserializeVector3();
                }
                if (tType == typeof(string))
                {
                    retVal = DeserializeString();
                }
                if (tType == typeof(byte))
                {
                    retVal = DeserializeByte();
                }
                if (tType == typeof(byte[]))
                {
                    retVal = DeserializeByteArray();
                }
                if (tType == typeof(Quaternion))
                {
                    retVal = DeserializeQuaternion();
                }
                if (tType == typeof(float))
                {
                    retVal = DeserializeFloat();
                }
                if (tType == typeof(short))
                {
                    retVal = DeserializeShort();
                }
                if (tType == typeof(int))
                {
                    retVal = DeserializeInt();
                }
                if (tType == typeof(long))
                {
                    retVal = DeserializeLong();
                }
                if (tType == typeof(ulong))
                {
                    retVal = DeserializeuLong();
                }
                if (tType == typeof(int[]))
                {
                    retVal = DeserializeIntArray();
                }
                if (tType == typeof(long[]))
                {
                    retVal = DeserializeLongArray();
                }
                if (tType == typeof(float[]))
                {
                    retVal = DeserializeFloatArray();
                }
                if (tType == typeof(NetUUID))
                {
                    retVal = DeserializeNetUUID();
                }                
                if (tType == typeof(System.Guid))
                {
                    retVal = DeserializeGuid();
                }

                return retVal;
            }

            /// <summary>
            /// Layout: one count byte, then that many tagged values. The count byte caps the list
            /// at 255 parameters, and when the buffer ends early the remaining iterations add
            /// nothing, so the array can be shorter than the count.
            /// </summary>
            public object[] DeserializeToParameterArray()
            {
                byte paramCount = DeserializeByte();
                List<object> parameters = new List<object>();
                for (int i = 0; i < paramCount; ++i)
                {
                    // Checking next lets a truncated buffer end the list instead of padding it
                    // with fallback values.
                    if (next)
                    {
                        parameters.Add(DeserializeByTypeIndex());
                    }
                }

                return parameters.ToArray();
            }

            /// <summary>
            /// Tag table shared by both directions of the tagged format. GetFieldTypeIndex must
            /// give the inverse mapping, and changing any number changes the bytes on the wire.
            /// Example: tag 14 is string, and GetFieldTypeIndex(typeof(string)) returns 14.
            /// </summary>
            public static Type GetFieldType(byte _T)
            {
                switch (_T)
                {
                    case (byte)1:
                        return typeof(bool);
                    case (byte)2:
                        return typeof(byte);
                    case (byte)3:
                        return typeof(byte[]);
                    case (byte)4:
                        return typeof(short);
                    case (byte)5:
                        return typeof(short[]);
                    case (byte)6:
                        return typeof(int);
                    case (byte)7:
                        return typeof(int[]);
                    case (byte)8:
                        return typeof(long);
                    case (byte)9:
                        return typeof(ulong);
                    case (byte)10:
                        return typeof(float);
                    case (byte)11:
                        return typeof(float[]);
                    case (byte)12:
                        return typeof(double);
                    case (byte)13:
                        return typeof(double[]);
                    case (byte)14:
                        return typeof(string);
                    case (byte)15:
                        return typeof(Vector2);
                    case (byte)16:
                        return typeof(Vector3);
                    case (byte)17:
                        return typeof(Quaternion);
                    case (byte)18:
                        return typeof(long[]);
                    case (byte)19:
                        return typeof(NetUUID);
                    case (byte)20:
                        return typeof(System.Guid);
                    // Unknown tags, including 0 from an unlisted type, are read as int.
                    default:
                        return typeof(int);
                }
            }

            /// <summary>
            /// Inverse of GetFieldType; a type with no entry yields 0, which GetFieldType in turn
            /// maps to int.
            /// </summary>
            public static byte GetFieldTypeIndex(Type _T)
            {
                if (_T == typeof(bool))
                {
                    return (byte)1;
                }
                if (_T == typeof(byte))
                {
                    return (byte)2;
                }
                if (_T == typeof(byte[]))
                {
                    return (byte)3;
                }
                if (_T == typeof(short))
                {
                    return (byte)4;
                }
                if (_T == typeof(short[]))
                {
                    return (byte)5;
                }
                if (_T == typeof(int))
                {
                    return (byte)6;
                }
                if (_T == typeof(int[]))
                {
                    return (byte)7;
                }
                if (_T == typeof(long))
                {
                    return (byte)8;
                }
                if (_T == typeof(ulong))
                {
                    return (byte)9;
                }
                if (_T == typeof(float))
                {
                    return (byte)10;
                }
                if (_T == typeof(float[]))
                {
                    return (byte)11;
                }
                if (_T == typeof(double))
                {
                    return (byte)12;
                }
                if (_T == typeof(double[]))
                {
                    return (byte)13;
                }
                if (_T == typeof(string))
                {
                    return (byte)14;
                }
                if (_T == typeof(Vector2))
                {
                    return (byte)15;
                }
                if (_T == typeof(Vector3))
                {
                    return (byte)16;
                }
                if (_T == typeof(Quaternion))
                {
                    return (byte)17;
                }
                if (_T == typeof(long[]))
                {
                    return (byte)18;
                }
                if (_T == typeof(NetUUID))
                {
                    return (byte)19;
                }
                if (_T == typeof(System.Guid))
                {
                    return (byte)20;
                }

                return (byte)0;
            }

            #endregion

            #region Helpers
            /// <summary>
            /// Reads from a caller-supplied array and advances the caller's own index by reference,
            /// leaving this serializer's cursor alone.
            /// </summary>
            private Vector3 DeserializeVector3(byte[] bytes, ref int index)
            {
                try
                {
                    Vector3 v = new Vector3();
                    v.x = BitConverter.ToSingle(bytes, index); index += 4;
                    v.y = BitConverter.ToSingle(bytes, index); index += 4;
                    v.z = BitConverter.ToSingle(bytes, index); index += 4;
                    return v;
                }
                catch (Exception e)
                {
                    return Vector3.zero;
                }
            }

            /// <summary>
            /// Same as the Vector3 helper, reading x, y, z and w from the caller's array and index;
            /// a short array gives identity.
            /// </summary>
            private Quaternion DeserializeQuaternion(byte[] bytes, ref int index)
            {
                try
                {
                    Quaternion q = new Quaternion();
                    q.x = BitConverter.ToSingle(bytes, index); index += 4;
                    q.y = BitConverter.ToSingle(bytes, index); index += 4;
                    q.z = BitConverter.ToSingle(bytes, index); index += 4;
                    q.w = BitConverter.ToSingle(bytes, index); index += 4;
                    return q;
                }
                catch (Exception e)
                {
                    return Quaternion.identity;
                }
            }

            /// <summary>
            /// Fills the shared v2bytes scratch list and returns a new array from it, so the
            /// returned array is not changed by later calls.
            /// </summary>
            byte[] GetBytes(Vector2 v)
            {
                v2bytes.Clear();

                v2bytes.AddRange(BitConverter.GetBytes(v.x));
                v2bytes.AddRange(BitConverter.GetBytes(v.y));

                return v2bytes.ToArray();
            }

            byte[] GetBytes(Vector3 v)
            {
                v3bytes.Clear();

                v3bytes.AddRange(BitConverter.GetBytes(v.x));
                v3bytes.AddRange(BitConverter.GetBytes(v.y));
                v3bytes.AddRange(BitConverter.GetBytes(v.z));

                return v3bytes.ToArray();
            }

            /// <summary>
            /// Static counterpart of GetBytes(Vector3) with its own list, so it needs no instance;
            /// its layout matches DeserializeVector3ByteArray.
            /// </summary>
            public static byte[] GetVector3Bytes(Vector3 v)
            {
                List<byte> bytes = new List<byte>(12);

                bytes.AddRange(BitConverter.GetBytes(v.x));
                bytes.AddRange(BitConverter.GetBytes(v.y));
                bytes.AddRange(BitConverter.GetBytes(v.z));

                return bytes.ToArray();
            }

            /// <summary>
            /// Order is x, y, z, w, matching DeserializeQuaternion.
            /// </summary>
            byte[] GetBytes(Quaternion q)
            {
                qbytes.Clear();

                qbytes.AddRange(BitConverter.GetBytes(q.x));
                qbytes.AddRange(BitConverter.GetBytes(q.y));
                qbytes.AddRange(BitConverter.GetBytes(q.z));
                qbytes.AddRange(BitConverter.GetBytes(q.w));

                return qbytes.ToArray();
            }

            /// <summary>
            /// Folds each negative coordinate to its magnitude plus 180 so the sign survives as a
            /// range: -33.9 becomes 213.9. DeserializeGPSCoordinate reverses this for stored values
            /// above 180. gps must not be null.
            /// </summary>
            byte[] GetBytes(GPSCoordinate gps)
            {
                gpsbytes.Clear();

                double lat = gps.lat;
                double lon = gps.lon;

                if (lat < 0)
                {
                    lat = -(lat) + 180;
                }

                if (lon < 0)
                {
                    lon = -(lon) + 180;
                }

                gpsbytes.AddRange(BitConverter.GetBytes(lat));
                gpsbytes.AddRange(BitConverter.GetBytes(lon));

                return gpsbytes.ToArray();
            }

            // Could have a few issues with this.  Suite our needs though.
            public void Clear()
            {
                // Empties the write buffer, drops the cached array and rewinds the cursor. Until
                // bytes are written and ByteArray is read, or Init runs, byteArray is null and
                // next cannot be read.
                byteStream.Clear();
                byteArray = null;
                index = 0;
            }

            /// <summary>
            /// Moves the cursor to p, for example 0 to read the buffer again from the start; p is
            /// not checked against the buffer length.
            /// </summary>
            public void ResetDataPointer(int p = 0)
            {
                index = p;
            }

            /// <summary>
            /// True while the cursor is before the end of the cached array. It reads the field
            /// rather than the ByteArray property, so it sees the snapshot from the last read, Init
            /// or setter call, and needs one of these to have run.
            /// </summary>
            public bool next
            {
                get
                {
                    return (index < byteArray.Length);
                }
            }

            /// <summary>
            /// Returns the buffer with its own length in front: a 12-byte buffer gives 16 bytes
            /// starting with the int 12. The cache is refreshed first so the prefix and the body
            /// match byteStream.
            /// </summary>
            public byte[] GetSizedByteArray()
            {
                if (byteArray == null || byteStream.Count != byteArray.Length)
                {
                    byteArray = byteStream.ToArray();
                }

                byte[] numBytes = BitConverter.GetBytes(byteArray.Length);
                byte[] all = new byte[4 + byteStream.Count];
                numBytes.CopyTo(all, 0);
                byteArray.CopyTo(all, 4);
                return all;
            }

            /// <summary>
            /// Cached view of byteStream. The getter rebuilds the array only when the counts
            /// differ, which is enough because writes only append; after 4 more bytes are written
            /// to an 8-byte buffer the count is 12 and the array is rebuilt.
            /// </summary>
            public byte[] ByteArray
            {
                get
                {
                    if (byteArray == null || byteStream.Count != byteArray.Length)
                    {
                        byteArray = byteStream.ToArray();
                    }
                    return byteArray;
                }
                // Replaces both the cache and the write buffer with the given bytes and rewinds
                // the cursor to 0, ready for reading from the start.
                set
                {
                    byteArray = value;
                    byteStream = new List<byte>(byteArray);
                    index = 0;
                }
            }
            #endregion
        }

        /// <summary>
        /// Named boolean flags packed into the bits of one long. Each name's position in the
        /// constructor list is its bit, so up to 64 names fit, and StateField can be sent as the
        /// whole state.
        /// </summary>
        public class BitState
        {
            /// <summary>
            /// The packed flags; bit i holds the state of the name at list position i.
            /// </summary>
            public long StateField { get; set; }
            /// <summary>
            /// Maps a name to its bit index. A name repeated in the list keeps its last position,
            /// and a name not in the list makes GetState and SetState throw KeyNotFoundException.
            /// </summary>
            Dictionary<string, int> StateMap = new Dictionary<string, int>();

            private BitState()
            {

            }
            /// <summary>
            /// A null list throws at states.Count.
            /// </summary>
            public BitState(List<string> states)
            {
                for (int i = 0; i < states.Count; ++i)
                {
                    StateMap[states[i]] = i;
                }
            }
            /// <summary>
            /// Shifts of a long use only the low 6 bits of the count, so index 64 reads the same
            /// bit as index 0.
            /// </summary>
            bool GetState(int index)
            {
                return ((StateField >> index) & 0x1) == 1;
            }

            void SetState(int index, bool value)
            {
                // 1L keeps the mask 64 bits wide: for index 1 the set path ORs in 2 and the clear
                // path ANDs with ~2.
                if (value)
                    StateField |= (1L << index);
                else
                    StateField &= ~(1L << index);
            }

            public bool GetState(string state)
            {
                return GetState(StateMap[state]);
            }

            public void SetState(string state, bool value)
            {
                SetState(StateMap[state], value);
            }
        }

        /// <summary>
        /// Integer-keyed store of bool, float and int values that can be turned into bytes and read
        /// back by a ByteHash that has registered the same keys and types.
        /// </summary>
        public class ByteHash
        {
            List<byte> _hash = new List<byte>();

            /// <summary>
            /// Values and their declared types share keys; the type decides how many bytes GetHash
            /// writes and SetHash reads.
            /// </summary>
            Dictionary<int, object> _hashDictionary = new Dictionary<int, object>();
            Dictionary<int, Type> _hashTypeDictionary = new Dictionary<int, Type>();
            /// <summary>
            /// Reader reused by SetHash; its ByteArray setter rewinds the cursor for each new hash.
            /// </summary>
            PacketSerializer packetSerializer = new PacketSerializer();

            /// <summary>
            /// Each entry becomes a 4-byte key followed by its value: 1 byte for bool, 4 for float
            /// or int; other types add only the key. Entries come out in dictionary enumeration
            /// order, which SetHash does not depend on because each value follows its own key.
            /// Example: key 3 holding int 7 gives 03 00 00 00 07 00 00 00 on a little-endian host.
            /// </summary>
            public byte[] GetHash()
            {
                _hash.Clear();
                foreach (KeyValuePair<int, object> kvp in _hashDictionary)
                {
                    _hash.AddRange(BitConverter.GetBytes(kvp.Key));
                    Type t = _hashTypeDictionary[kvp.Key];
                    object o = kvp.Value;
                    if (t == typeof(bool))
                    {
                        _hash.AddRange(BitConverter.GetBytes((bool)o));
                    }
                    if (t == typeof(float))
                    {
                        _hash.AddRange(BitConverter.GetBytes((float)o));
                    }
                    if (t == typeof(int))
                    {
                        _hash.AddRange(BitConverter.GetBytes((int)o));
                    }
                }
                return _hash.ToArray();
            }

            /// <summary>
            /// Records typeof(T), the static type at the call and not the runtime type, so
            /// SetValue&lt;object&gt;(1, 5) stores type object and GetHash writes only the key for
            /// it.
            /// </summary>
            public void SetValue<T>(int index, T val)
            {
                _hashDictionary[index] = val;
                _hashTypeDictionary[index] = typeof(T);
            }

            /// <summary>
            /// Reads key/value pairs until the end of hash. Each key must already have a type from
            /// SetValue, or the lookup throws KeyNotFoundException; the values read overwrite the
            /// stored ones.
            /// </summary>
            public void SetHash(byte[] hash)
            {
                packetSerializer.ByteArray = hash;

                while (packetSerializer.next)
                {
                    int index = packetSerializer.DeserializeInt();
                    Type t = _hashTypeDictionary[index];
                    if (t == typeof(bool))
                    {
                        _hashDictionary[index] = packetSerializer.DeserializeBool();
                    }
                    if (t == typeof(float))
                    {
                        _hashDictionary[index] = packetSerializer.DeserializeFloat();
                    }
                    if (t == typeof(int))
                    {
                        _hashDictionary[index] = packetSerializer.DeserializeInt();
                    }
                }
            }

            /// <summary>
            /// Unboxing cast: T must be the exact stored type, so an int stored and read back as
            /// long throws InvalidCastException.
            /// </summary>
            public T GetValue<T>(int index)
            {
                return (T)(_hashDictionary[index]);
            }

        }

        #endregion
    }
}
