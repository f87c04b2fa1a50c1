/*
 * Defines the enums that pick phases, current inputs, duration classes, averaging periods, tabs
 * and the quantity to extract from a frame. FrameInfoGraph has 31 voltage and 31 current harmonic
 * members, matching the 31-entry harmonic arrays.
 */
namespace Aquarel_plus
{
    public enum Phases { A=0, B, C, other};
    public enum CurrentAssignment { I1 = 0, I2, I3, I1inv, I2inv, I3inv};
    public enum Durations { Duration_10_200 = 0, Duration_200_500, Duration_500_1000, Duration_1000_5000, Duration_5000_60000, Duration_60000_plus, Duration_invalid };

    /// <summary>
    /// Numbering starts at 1, so a FrameType of zero matches no member.
    /// </summary>
    public enum FrameType { Avg30s=1, Avg1min, Avg5min, Avg10min, Avg15min, Avg30min, Avg60min };

    public enum FrameInfoHarmo { VoltageHarm=0, CurrentHarm };
    /// <summary>
    /// Values follow declaration order from 0; GetInfoGraph matches cases by member, so its order
    /// need not follow this one.
    /// </summary>
    public enum FrameInfoGraph { MinVoltage = 0, AvgVoltage, MaxVoltage, FondamVoltage, 
        MinCurrent, AvgCurrent, MaxCurrent, FondamCurrent, PhaseAngle, PhiAngle, 
        THDVoltage, THDCurrent, 
        ApparentPower, RealPower, ReactivePower, ApparentEnergy, RealEnergy, ReactiveEnergy,
        HarmoU2, HarmoU3, HarmoU4, HarmoU5, HarmoU6, HarmoU7, HarmoU8, HarmoU9, HarmoU10, 
        HarmoU11, HarmoU12, HarmoU13, HarmoU14, HarmoU15, HarmoU16, 
        HarmoU17, HarmoU18, HarmoU19, HarmoU20, HarmoU21, HarmoU22, HarmoU23, HarmoU24, 
        HarmoU25, HarmoU26, HarmoU27, HarmoU28, HarmoU29, HarmoU30, HarmoU31, HarmoU32,
        HarmoI2, HarmoI3, HarmoI4, HarmoI5, HarmoI6, HarmoI7, HarmoI8, HarmoI9, HarmoI10,
        HarmoI11, HarmoI12, HarmoI13, HarmoI14, HarmoI15, HarmoI16,
        HarmoI17, HarmoI18, HarmoI19, HarmoI20, HarmoI21, HarmoI22, HarmoI23, HarmoI24,
        HarmoI25, HarmoI26, HarmoI27, HarmoI28, HarmoI29, HarmoI30, HarmoI31, HarmoI32
    };

    public enum OtherInfoGraph { ApparentPowerTri, RealPowerTri, ReactivePowerTri,
                                ApparentEnergyTri, RealEnergyTri, ReactiveEnergyTri,
                                Frequency, CosPhiTri, DeseqHomo, DeseqInv}

    public enum TabsIndexes { Invisible, Campagne, Graphique, Donnees, Evenements, Harmoniques,  TCFM, Standards, Contacts, Conformite };
}
