/*
 * Builds the application-level parameter set. InitializeFactory creates each parameter, fills in
 * its key, its initial and default values and its SCPI binding where one exists, and adds it to
 * the factory. Every parameter added here is saved and recalled with the answer file. The
 * constructor only names the factory and sets SkipDataCollect. The byte-order setting is also
 * pushed once into ScpiListQuery while the factory is being initialized.
 */
using System;
using System.Text;

using Agilent.SA.Instrument.Shared;
using Agilent.SA.Instrument.Shared.Api;

using Agilent.SA.Physics;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.InstInterfaces;

using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    public class AppBaseStateFactory : StateFactoryBase
    {
        public AppBaseStateFactory() : base("AppBaseStateFactory")
        {
            this.SkipDataCollect = true;
        }

        protected internal override void InitializeFactory()
        {

            #region "Continuous Mode"

            // Continuous mode starts on: Value and DefaultValue are both true, and the
            // FormattedValue text "On" matches that initial value.
            BooleanParameter continuousModeParam = new BooleanParameter();
            continuousModeParam.AllowReentrantCalls = false;
            continuousModeParam.CustomerVisible = true;
            continuousModeParam.DefaultValue = true;
            continuousModeParam.DisabledErrorMessage = string.Empty;
            continuousModeParam.DisplayName = string.Empty;
            continuousModeParam.FormatProvider = null;
            continuousModeParam.FormattedValue = "On";
            continuousModeParam.Key = "Continuous Mode";
            continuousModeParam.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            continuousModeParam.Value = true;
            continuousModeParam.WrapAround = true;
            this.Add(continuousModeParam);

            #endregion Continuous

            #region "Active Meas"

            // The active measurement is kept as a string of at most 255 characters with
            // surrounding whitespace trimmed, and it starts empty.
            StringParameter activeParam = new StringParameter();
            activeParam.CustomerVisible = true;
            activeParam.DisabledErrorMessage = string.Empty;
            activeParam.DisplayName = string.Empty;
            activeParam.FormattedValue = "";
            activeParam.Key = "Active Measurement";
            activeParam.MaximumLength = 255;
            activeParam.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            activeParam.TrimWhitespace = true;
            this.Add(activeParam);

            #endregion Active Meas

            #region FormatData

            EnumParameter<DataFormatType> formatDataParam = new EnumParameter<DataFormatType>(true);
            formatDataParam.Key = "FormatData";
            formatDataParam.Value = DataFormatType.Full;
            formatDataParam.DefaultValue = DataFormatType.Full;
            formatDataParam.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            this.Add(formatDataParam);

            #endregion FormatData

            #region ByteOrder

            // Only the default is set here, so Value is whatever the parameter holds after
            // construction. SetByteOrder is handed that value once, so ScpiListQuery starts out
            // agreeing with the parameter, but nothing in this method passes on later changes.
            EnumParameter<ByteOrderType> byteOrderParam = new EnumParameter<ByteOrderType>(true);
            byteOrderParam.Key = "ByteOrder";
            byteOrderParam.DefaultValue = ByteOrderType.Normal;
            byteOrderParam.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            this.SetScpiCommand(byteOrderParam, ":FORMat:BORDer");
            ScpiListQuery.SetByteOrder(byteOrderParam.Value);
            this.Add(byteOrderParam);

            #endregion ByteOrder

            #region ":FORMat:DATA"

            // Maps each FormatType to its SCPI mnemonic. By SCPI convention the upper-case letters
            // form the short form, so ASCii stands for both ASC and ASCII.
            EnumMemberInfoHashtable members = new EnumMemberInfoHashtable();
            members.Add(new EnumMemberInfo(FormatType.Ascii, "ASCii"));
            members.Add(new EnumMemberInfo(FormatType.Integer, "INTeger"));
            members.Add(new EnumMemberInfo(FormatType.Real, "REAL"));

            // Unlike the other enum parameters, this one is built with false and given an explicit
            // member table, and no SCPI command is bound to it here.
            EnumParameter<FormatType> formatDataTypeParam = new EnumParameter<FormatType>(false);
            formatDataTypeParam.Key = "FormatDataType";
            formatDataTypeParam.Members = members;
            formatDataTypeParam.DefaultValue = FormatType.Ascii;
            formatDataTypeParam.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            this.Add(formatDataTypeParam);

            // Bit count that goes with the data format type; it defaults to 8.
            IntParameter formatDataBits = new IntParameter();
            formatDataBits.Key = "FormatDataBits";
            formatDataBits.DefaultValue = 8;
            formatDataBits.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            this.Add(formatDataBits);

            #endregion ":FORMat:DATA"
            #region adjust atten type

            // The attenuation adjust type starts at Auto. The bracketed nodes in the SCPI path are
            // optional, so :POW:RANG:OPT:TYPE reaches the same parameter.
            EnumParameter<AdjustAttenType> adjAtten = new EnumParameter<AdjustAttenType>(true);
            adjAtten.DefaultValue = AdjustAttenType.Auto;
            adjAtten.Key = "Adjust Atten Type";
            adjAtten.Value = AdjustAttenType.Auto;
            adjAtten.SaveRecallType = SaveRecallScope.SaveRecallAnswerFile;
            this.SetScpiCommand(adjAtten, "[:SENSe]:POWer[:RF]:RANGe:OPTimize:TYPE");
            this.Add(adjAtten);
            #endregion
        }
    }
}
