using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace App.Imaging
{
    internal class ViewState : WordCell
    {
        public Point Origin;

        public System.Int32 Rotation;

        public System.Double Scale;

        /// <summary>
        /// Fields stay zero here; Deserialize always sets Scale.
        /// </summary>
        public ViewState()
        {
        }

        public ViewState(string name) : base(name)
        {
            Origin = new Point(PackedData.ReadDouble(15240), PackedData.ReadDouble(15248));
            Rotation = PackedData.ReadInt(15256);
            Scale = PackedData.ReadDouble(15260);
        }

        public System.Double GetRotationRadians()
        {
            return GeometryHelper.ToRatio(Rotation);
        }

        public double GetMinimum()
        {
            return PackedData.ReadDouble(15216);
        }

        public double GetMaximum()
        {
            return PackedData.ReadDouble(15224);
        }

        public override Dictionary<object , object> Serialize(Dictionary<object , object> data)
        {
            var baseData = base.Serialize(data);
            
            // These keys must match the ones Deserialize reads.
            InstanceHolder48.Invoke(data, StringTable.GetString(26704), GeometryHelper.PointToDictionary(Origin));
            InstanceHolder48.Invoke(data, StringTable.GetString(26713), (object)Rotation);
            InstanceHolder48.Invoke(data, StringTable.GetString(26722), (object)Scale);
            return data;
        }

        public override void Deserialize(Dictionary<object , object> data)
        {
            base.Deserialize(data);
            // Each key is optional, and a missing origin or rotation keeps the current value. The
            // origin must arrive as a JObject, which is what parsed JSON gives.
            if (SelfHolder007.Invoke(data, StringTable.GetString(26704)))
                Origin = GeometryHelper.PointFromDictionary(((JObject)SingletonHolder083.Invoke(data, StringTable.GetString(26704))).ToObject<Dictionary<object , object>>());
            // The rotation must be a boxed long, as Json.NET gives for integers; a boxed int would
            // throw when unboxed.
            if (SelfHolder007.Invoke(data, StringTable.GetString(26713)))
                Rotation = (int)(long)SingletonHolder083.Invoke(data, StringTable.GetString(26713));
            // Unlike the others, a missing scale is reset to a packed default rather than kept.
            if (SelfHolder007.Invoke(data, StringTable.GetString(26722)))
                Scale = SelfHolder058.Invoke(SingletonHolder083.Invoke(data, StringTable.GetString(26722)));
            else
                Scale = PackedData.ReadDouble(15232);
        }
    }
}
