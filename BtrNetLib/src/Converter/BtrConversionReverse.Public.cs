using BtrNetModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace BtrNetLib.Converter
{
    /// <summary>
    /// Maps an object T to a stored structure W, the reverse of BtrConversion: each property with a
    /// BtrConversionAttribute is written to the field(s) it names; nested classes and List&lt;&gt;
    /// properties fill the inner structure or the array elements. Arrays get their declared length.
    /// </summary>
    internal sealed partial class BtrConversionReverse<T, W>
    {
        #region Methodes Publiques

        public W ConversionNetToBtr(T netData)
        {
            try
            {
                return (W)ConvertTypeClass(typeof(W), netData);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur ConversionNetToBtr", ex);
                return default(W);
            }
        }

        #endregion Methodes Publiques

        #region Methodes privees

        /// <summary>A boxed btrType with every array at its SizeConst length, filled from netData (may be null).</summary>
        private object ConvertTypeClass(Type btrType, object netData)
        {
            var btrData = Activator.CreateInstance(btrType);

            foreach (var fi in btrType.GetFields())
            {
                if (fi.FieldType.IsArray)
                {
                    var elemType = fi.FieldType.GetElementType();
                    var arr = Array.CreateInstance(elemType, fi.GetCustomAttribute<MarshalAsAttribute>().SizeConst);
                    if (elemType.IsValueType && !elemType.IsPrimitive)
                        for (int i = 0; i < arr.Length; i++)
                            arr.SetValue(ConvertTypeClass(elemType, null), i);
                    fi.SetValue(btrData, arr);
                }
                else if (fi.FieldType.IsValueType && !fi.FieldType.IsPrimitive && !fi.FieldType.IsEnum)
                {
                    fi.SetValue(btrData, ConvertTypeClass(fi.FieldType, null));
                }
            }

            if (netData == null)
                return btrData;

            foreach (var pi in netData.GetType().GetProperties())
            {
                var convAttr = pi.GetCustomAttributes(typeof(BtrConversionAttribute), false).Cast<BtrConversionAttribute>().SingleOrDefault();
                if (convAttr == null)
                    continue;

                var fields = convAttr.NbField == 2 ? new[] { convAttr.BtrField1, convAttr.BtrField2 } : new[] { convAttr.BtrField1 };
                foreach (var fi in fields.Select(f => btrType.GetField(f)))
                {
                    // Simple property: value type or string
                    if (pi.PropertyType.IsValueType || pi.PropertyType == typeof(string))
                    {
                        fi.SetValue(btrData, ConvertDataSimple(pi, netData, fi, convAttr));
                    }
                    // Class property: the nested structure
                    else if (pi.PropertyType.IsClass && !pi.PropertyType.IsGenericType)
                    {
                        fi.SetValue(btrData, ConvertTypeClass(fi.FieldType, pi.GetValue(netData)));
                    }
                    // List property: the elements of the array field, up to its length
                    else if (pi.PropertyType.IsGenericType && pi.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var objList = (IList)pi.GetValue(netData);
                        var arr = (Array)fi.GetValue(btrData);
                        var listType = pi.PropertyType.GetGenericArguments()[0];

                        for (int idx = 0; objList != null && idx < objList.Count && idx < arr.Length; idx++)
                        {
                            if (listType.IsValueType || listType == typeof(string))
                                arr.SetValue(ConvertDataSimple(pi, netData, fi, convAttr, idx), idx);
                            else
                                arr.SetValue(ConvertTypeClass(fi.FieldType.GetElementType(), objList[idx]), idx);
                        }
                    }
                }
            }

            return btrData;
        }

        #endregion Methodes privees
    }
}
