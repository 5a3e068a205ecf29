using System;

namespace Cognex.VisionPro
{
    /// <summary>Allows associating serialization options with a field in a
    /// serializable class.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CogSerializationOptionsAttributeMine : System.Attribute
    {
        #region Properties

        /// <summary>Gets and sets which variation of the field is supported</summary>
        public CogSerializationOptionsConstantsMine OptionBitMine;

        #endregion

        #region Constructors

        /// <summary>Create an instance of CogSerializationOptionsAttributeMine that
        /// expresses what variation is supported by an associated field</summary>
        /// <param name="optionBit">The variation of the field that is supported.</param>
        public CogSerializationOptionsAttributeMine(CogSerializationOptionsConstantsMine optionBit)
        {
            // Stored as given. AllowMultiple keeps its default of false, so a field carries at
            // most one such attribute and therefore one option.
            OptionBitMine = optionBit;
        }

        #endregion
    }
}
