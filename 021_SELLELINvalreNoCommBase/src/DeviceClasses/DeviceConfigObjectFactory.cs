/*
 * Builds device-configuration objects from XML elements, picking the concrete class from each
 * element's Type attribute. Devices, tags, structure members and data types each have their own
 * switch. An unrecognized or missing Type falls back to a generic or default class, so loading
 * does not fail on an unknown value. Drivers and devices receive the factory itself so they can
 * build their children through it. Every method is virtual, so a derived factory can add further
 * types.
 */
using System;
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;

namespace SELLELIN.valreNo.CommBase.DeviceClasses
{
    public class DeviceConfigObjectFactory : IDeviceConfigObjectFactory
    {
        public virtual DrvInst CreateDrvInst(IXmlElement elem)
        {
            return new DrvInst(elem, this);
        }

        public virtual DevInst CreateDevInst(IXmlElement elem)
        {
            String elemType = elem.GetAttribute("Type");
            switch (elemType)
            {
                case "SiemensS7":
                    return new SiemensS7DevInst(elem, this);
                case "MBM":
                    return new ModbusDevInst(elem, this);
                case "MBMSerial":
                    return new ModbusSerialDevInst(elem, this);
                case "GETCP":
                    return new GETcpDevInst(elem, this);
                // "CLX" and any other or absent value share this branch, so a device element
                // without a Type attribute still loads as CLXBPDevInst.
                case "CLX":
                default:
                    return new CLXBPDevInst(elem, this);
            }
        }

        public virtual TagInst CreateTagInst(IXmlElement elem)
        {
            String elemType = elem.GetAttribute("Type");
            // The tag switch has no "MBMSerial" case, so tags with that Type come back as a plain
            // TagInst.
            switch (elemType)
            {
                case "SiemensS7":
                    return new SiemensS7TagInst(elem);
                case "MBM":
                    return new ModbusTagInst(elem);
                case "GETCP":
                    return new GETcpTagInst(elem);
                default:
                    return new TagInst(elem);
            }
        }

        public virtual StructMbr CreateStructMbr(IXmlElement elem)
        {
            String elemType = elem.GetAttribute("Type");
            switch (elemType)
            {
                case "SiemensS7":
                    return new SiemensS7StructMbr(elem);
                default:
                    return new StructMbr(elem);
            }
        }

        public virtual DataType CreateDataType(IXmlElement elem)
        {
            String elemType = elem.GetAttribute("Type");
            switch (elemType)
            {
                case "BinaryDataType":
                    return new BinaryDataType(elem);
                default:
                    return new DataType(elem);
            }
        }
    }
}
