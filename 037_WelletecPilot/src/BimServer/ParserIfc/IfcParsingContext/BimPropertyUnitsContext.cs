/*
 * Resolves the unit that an IFC project assigns to a value type and packs it into a 16-bit code.
 * The constructor indexes the project's unit assignment by unit type, storing entity labels rather
 * than instances. It then fills three tables that map measure type names to unit enums.
 * GetUnitByTypeName, GetUnitByType and GetDerivedUnitByType turn a name or enum into a label and
 * fetch the instance from the model. They pass it to GetUnitByInstance, which puts the helper's
 * unit number in the high byte and a prefix number in the low byte; a lookup miss in any of them
 * yields 0.
 */
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.Interfaces;
using Welletec.Pilot.Bim.ParserIfc.IfcParsingContext;

namespace Welletec.Pilot.BimServer.ParserIfc.IfcParsingContext
{
    internal class BimPropertyUnitsContext
    {
        /// <summary>
        /// Kept so that the labels stored in the dictionaries can be turned back into entities
        /// through Model.Instances on each lookup.
        /// </summary>
        private IModel Model { get; }

        /// <summary>
        /// Named unit type to the entity label of the project's unit of that type. It is built with
        /// ToDictionary, so two assigned named units with the same UnitType make the constructor
        /// throw ArgumentException.
        /// </summary>
        internal Dictionary<IfcUnitEnum, int> NamedUnitCollection { get; private set; } = new Dictionary<IfcUnitEnum, int>();
        /// <summary>
        /// Derived units that have no UserDefinedType, keyed by their enum; a repeated UnitType
        /// throws in the same way.
        /// </summary>
        internal Dictionary<IfcDerivedUnitEnum, int> DerivedUnitCollection { get; private set; } = new Dictionary<IfcDerivedUnitEnum, int>();
        /// <summary>
        /// Derived units that carry a UserDefinedType, grouped by the string form of that type, so
        /// several labels can share one key.
        /// </summary>
        internal Dictionary<string, List<int>> UserDerivedUnitCollection { get; private set; } = new Dictionary<string, List<int>>();

        /// <summary>
        /// Consulted first by GetUnitByTypeName. It adds positive variants such as
        /// IfcPositiveLengthMeasure, which resolve to the same unit as their base measure.
        /// </summary>
        internal Dictionary<string, IfcUnitEnum> DefaultMeasures { get; private set; } = new Dictionary<string, IfcUnitEnum>();
        internal Dictionary<string, IfcUnitEnum> DefaultNamed { get; private set; } = new Dictionary<string, IfcUnitEnum>();
        /// <summary>
        /// A name present in both DefaultNamed and DefaultDerived resolves through DefaultNamed,
        /// because GetUnitByTypeName checks it first. For example, IfcFrequencyMeasure gives
        /// FREQUENCYUNIT.
        /// </summary>
        internal Dictionary<string, IfcDerivedUnitEnum> DefaultDerived { get; private set; } =  new Dictionary<string, IfcDerivedUnitEnum>();

        public BimPropertyUnitsContext(IIfcProject project)
        {
            Model = project.Model;
            // Requires project.UnitsInContext to be set, since its Units are read directly here
            // and in the next two queries.
            NamedUnitCollection = project.UnitsInContext.Units
                .OfType<IIfcNamedUnit>()
                .ToDictionary(x => x.UnitType, y => y.EntityLabel);

            
            DerivedUnitCollection = project.UnitsInContext.Units
                .OfType<IIfcDerivedUnit>()
                .Where(x => !x.UserDefinedType.HasValue)
                .ToDictionary(x => x.UnitType, y => y.EntityLabel);

            
            // The nullable UserDefinedType is the group key, and only non-null keys reach this
            // point because of the Where filter.
            UserDerivedUnitCollection = project.UnitsInContext.Units
                .OfType<IIfcDerivedUnit>()
                .Where(x => x.UserDefinedType.HasValue)
                .GroupBy(x => x.UserDefinedType)
                .ToDictionary(x => x.Key.ToString(), y => y.Select(z => z.EntityLabel).ToList());

            // These run after the unit dictionaries are built. Each fills its own table, so their
            // relative order does not change any result.
            FillDefaultMeasures();
            FillDefaultNamed();
            FillDefaultDerived();

        }

        

        /// <summary>
        /// Tries DefaultMeasures, then DefaultNamed, then DefaultDerived, and only the first table
        /// containing the name is used. A name found there whose unit the project lacks returns 0
        /// without trying later tables. Example: "IfcLengthMeasure" gives LENGTHUNIT, then the
        /// length unit's label, then its instance, then the encoded code.
        /// </summary>
        public short GetUnitByTypeName(string typeName)
        {
            // Also keeps a null key away from TryGetValue, which would throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(typeName))
            {
                return 0;
            }

            if (DefaultMeasures.TryGetValue(typeName, out var namedUnit))
            {
                if (NamedUnitCollection.TryGetValue(namedUnit, out var label))
                {
                    // If the label does not resolve to an IIfcUnit, the as-cast yields null, and
                    // GetUnitByInstance returns 0 for null.
                    var result = Model.Instances[label] as IIfcUnit;
                    return GetUnitByInstance(result);
                }
            }
            else if (DefaultNamed.TryGetValue(typeName, out var named))
            {
                if (NamedUnitCollection.TryGetValue(named, out var label))
                {
                    var result = Model.Instances[label] as IIfcUnit;
                    return GetUnitByInstance(result);
                }

            }else if (DefaultDerived.TryGetValue(typeName, out var derived))
            {
                if (DerivedUnitCollection.TryGetValue(derived, out var label))
                {
                    var result = Model.Instances[label] as IIfcUnit;
                    return GetUnitByInstance(result);
                }
            }


            return 0;
        }
        /// <summary>
        /// The same resolution as the named branches of GetUnitByTypeName, but starting from the
        /// enum itself.
        /// </summary>
        public short GetUnitByType(IfcUnitEnum type)
        {
            
            if (NamedUnitCollection.TryGetValue(type, out var label))
            {
                var result = Model.Instances[label] as IIfcUnit;
                return GetUnitByInstance(result);
            }

            return 0;
        }

        /// <summary>
        /// Only non-user-defined derived units are searched, because UserDerivedUnitCollection is
        /// not consulted.
        /// </summary>
        public short GetDerivedUnitByType(IfcDerivedUnitEnum type)
        {

            
            if(DerivedUnitCollection.TryGetValue(type, out var label))
            {
                var result = Model.Instances[label] as IIfcUnit;
                return GetUnitByInstance(result);
            }

            return 0;
        }

        /// <summary>
        /// Result is (unit number &lt;&lt; 8) | (prefix &amp; 0xFF), where the low byte is non-zero
        /// only for prefixed SI units. Example: if getUnit returns 2 and getPrefix returns 3, the
        /// result is 512 | 3 = 515 (0x0203). Unit numbers above 127 land in the sign bit after the
        /// short cast and give negative codes.
        /// </summary>
        public short GetUnitByInstance(IIfcUnit unit)
        {
            short prefix;
            switch (unit)
            {
                // Covers SI and conversion-based units. Any other named unit kind falls through to
                // return 0.
                case (IIfcNamedUnit):
                    {
                        if (unit is IIfcSIUnit namedUnit)
                        {
                            // An SI unit without a prefix gets 0 in the low byte. Masking with
                            // 0xFF keeps only the prefix's low eight bits.
                            prefix = (short)(namedUnit.Prefix == null ? 0 : BimUnitHelper.getPrefix(namedUnit.Prefix.Value));
                            return (short)((((short)BimUnitHelper.getUnit(namedUnit.Name)) << 8) | (prefix & 0xFF));
                        }
                        else if (unit is IIfcConversionBasedUnit convertedUnit)
                        {
                            // A conversion-based unit is identified by its Name text through the
                            // string overload of getUnit, and it never carries a prefix.
                            return (short)((((short)BimUnitHelper.getUnit((string)convertedUnit.Name.Value)) << 8) | (0 & 0xFF));
                        }
                        return 0;
                    }
                case (IIfcDerivedUnit):
                    {
                        // The pattern case guarantees the as-cast succeeds. The unit number comes
                        // from the UnitType enum alone.
                        var derived = unit as IIfcDerivedUnit;
                        return (short)((((short)BimUnitHelper.getUnit(derived.UnitType)) << 8) | (0 & 0xFF));
                    }
            }
            // Reached for null and for IIfcUnit kinds that are neither named nor derived.
            return 0;
        }

        /// <summary>
        /// Encodes straight from the enum without checking that the project declares such a unit.
        /// It gives the same code GetDerivedUnitByType would give for a matching unit, but it is
        /// non-zero even when the project has none.
        /// </summary>
        public short GetDerivedUnitUnsafe(IfcDerivedUnitEnum unitType)
        {
            return (short)((((short)BimUnitHelper.getUnit(unitType)) << 8) | (0 & 0xFF));
        }

        /// <summary>
        /// Keys are IFC measure type names, matched exactly and case-sensitively as the default
        /// string comparer does.
        /// </summary>
        private void FillDefaultDerived()
        {
            DefaultDerived["IfcAngularVelocityMeasure"] = IfcDerivedUnitEnum.ANGULARVELOCITYUNIT;
            DefaultDerived["IfcAreaDensityMeasure"] = IfcDerivedUnitEnum.AREADENSITYUNIT;
            DefaultDerived["IfcCompoundPlaneAngleMeasure"] = IfcDerivedUnitEnum.COMPOUNDPLANEANGLEUNIT;
            DefaultDerived["IfcDynamicViscosityMeasure"] = IfcDerivedUnitEnum.DYNAMICVISCOSITYUNIT;
            DefaultDerived["IfcHeatFluxDensityMeasure"] = IfcDerivedUnitEnum.HEATFLUXDENSITYUNIT;
            DefaultDerived["IfcIntegerCountRateMeasure"] = IfcDerivedUnitEnum.INTEGERCOUNTRATEUNIT;
            DefaultDerived["IfcIsothermalMoistureCapacityMeasure"] = IfcDerivedUnitEnum.ISOTHERMALMOISTURECAPACITYUNIT;
            DefaultDerived["IfcKinematicViscosityMeasure"] = IfcDerivedUnitEnum.KINEMATICVISCOSITYUNIT;
            DefaultDerived["IfcLinearVelocityMeasure"] = IfcDerivedUnitEnum.LINEARVELOCITYUNIT;
            DefaultDerived["IfcMassDensityMeasure"] = IfcDerivedUnitEnum.MASSDENSITYUNIT;
            DefaultDerived["IfcMassFlowRateMeasure"] = IfcDerivedUnitEnum.MASSFLOWRATEUNIT;
            DefaultDerived["IfcMoistureDiffusivityMeasure"] = IfcDerivedUnitEnum.MOISTUREDIFFUSIVITYUNIT;
            DefaultDerived["IfcMolecularWeightMeasure"] = IfcDerivedUnitEnum.MOLECULARWEIGHTUNIT;
            DefaultDerived["IfcSpecificHeatCapacityMeasure"] = IfcDerivedUnitEnum.SPECIFICHEATCAPACITYUNIT;
            DefaultDerived["IfcThermalAdmittanceMeasure"] = IfcDerivedUnitEnum.THERMALADMITTANCEUNIT;
            DefaultDerived["IfcThermalConductivityMeasure"] = IfcDerivedUnitEnum.THERMALCONDUCTANCEUNIT;
            DefaultDerived["IfcThermalResistanceMeasure"] = IfcDerivedUnitEnum.THERMALRESISTANCEUNIT;
            DefaultDerived["IfcThermalTransmittanceMeasure"] = IfcDerivedUnitEnum.THERMALTRANSMITTANCEUNIT;
            DefaultDerived["IfcVaporPermeabilityMeasure"] = IfcDerivedUnitEnum.VAPORPERMEABILITYUNIT;
            DefaultDerived["IfcVolumetricFlowRateMeasure"] = IfcDerivedUnitEnum.VOLUMETRICFLOWRATEUNIT;
            // This key also exists in DefaultNamed, which wins in GetUnitByTypeName.
            DefaultDerived["IfcFrequencyMeasure"] = IfcDerivedUnitEnum.ROTATIONALFREQUENCYUNIT;
            DefaultDerived["IfcTorqueMeasure"] = IfcDerivedUnitEnum.TORQUEUNIT;
            DefaultDerived["IfcMomentOfInertiaMeasure"] = IfcDerivedUnitEnum.MOMENTOFINERTIAUNIT;
            DefaultDerived["IfcLinearMomentMeasure"] = IfcDerivedUnitEnum.LINEARMOMENTUNIT;
            DefaultDerived["IfcLinearForceMeasure"] = IfcDerivedUnitEnum.LINEARFORCEUNIT;
            DefaultDerived["IfcPlanarForceMeasure"] = IfcDerivedUnitEnum.PLANARFORCEUNIT;
            DefaultDerived["IfcModulusOfElasticityMeasure"] = IfcDerivedUnitEnum.MODULUSOFELASTICITYUNIT;
            DefaultDerived["IfcShearModulusMeasure"] = IfcDerivedUnitEnum.SHEARMODULUSUNIT;
            DefaultDerived["IfcLinearStiffnessMeasure"] = IfcDerivedUnitEnum.LINEARSTIFFNESSUNIT;
            DefaultDerived["IfcRotationalStiffnessMeasure"] = IfcDerivedUnitEnum.ROTATIONALSTIFFNESSUNIT;
            DefaultDerived["IfcModulusOfSubgradeReactionMeasure"] = IfcDerivedUnitEnum.MODULUSOFSUBGRADEREACTIONUNIT;
            DefaultDerived["IfcAccelerationMeasure"] = IfcDerivedUnitEnum.ACCELERATIONUNIT;
            DefaultDerived["IfcCurvatureMeasure"] = IfcDerivedUnitEnum.CURVATUREUNIT;
            DefaultDerived["IfcHeatingValueMeasure"] = IfcDerivedUnitEnum.HEATINGVALUEUNIT;
            DefaultDerived["IfcIonConcentrationMeasure"] = IfcDerivedUnitEnum.IONCONCENTRATIONUNIT;
            DefaultDerived["IfcLuminousIntensityDistributionMeasure"] = IfcDerivedUnitEnum.LUMINOUSINTENSITYDISTRIBUTIONUNIT;
            DefaultDerived["IfcMassPerLengthMeasure"] = IfcDerivedUnitEnum.MASSPERLENGTHUNIT;
            DefaultDerived["IfcModulusOfLinearSubgradeReactionMeasure"] = IfcDerivedUnitEnum.MODULUSOFLINEARSUBGRADEREACTIONUNIT;
            DefaultDerived["IfcModulusOfRotationalSubgradeReactionMeasure"] = IfcDerivedUnitEnum.MODULUSOFROTATIONALSUBGRADEREACTIONUNIT;
            DefaultDerived["IfcPHMeasure"] = IfcDerivedUnitEnum.PHUNIT;
            DefaultDerived["IfcRotationalMassMeasure"] = IfcDerivedUnitEnum.ROTATIONALMASSUNIT;
            DefaultDerived["IfcSectionalAreaIntegralMeasure"] = IfcDerivedUnitEnum.SECTIONAREAINTEGRALUNIT;
            DefaultDerived["IfcSectionModulusMeasure"] = IfcDerivedUnitEnum.SECTIONMODULUSUNIT;
            DefaultDerived["IfcSoundPowerLevelMeasure"] = IfcDerivedUnitEnum.SOUNDPOWERLEVELUNIT;
            DefaultDerived["IfcSoundPowerMeasure"] = IfcDerivedUnitEnum.SOUNDPOWERUNIT;
            DefaultDerived["IfcSoundPressureLevelMeasure"] = IfcDerivedUnitEnum.SOUNDPRESSURELEVELUNIT;
            DefaultDerived["IfcSoundPressureMeasure"] = IfcDerivedUnitEnum.SOUNDPRESSUREUNIT;
            DefaultDerived["IfcTemperatureGradientMeasure"] = IfcDerivedUnitEnum.TEMPERATUREGRADIENTUNIT;
            DefaultDerived["IfcTemperatureRateOfChangeMeasure"] = IfcDerivedUnitEnum.TEMPERATURERATEOFCHANGEUNIT;
            DefaultDerived["IfcThermalExpansionCoefficientMeasure"] = IfcDerivedUnitEnum.THERMALEXPANSIONCOEFFICIENTUNIT;
            DefaultDerived["IfcWarpingConstantMeasure"] = IfcDerivedUnitEnum.WARPINGCONSTANTUNIT;
            DefaultDerived["IfcWarpingMomentMeasure"] = IfcDerivedUnitEnum.WARPINGMOMENTUNIT;
            // It resolves only when the project has a derived unit whose UnitType is USERDEFINED
            // and that has no UserDefinedType, because the others go to UserDerivedUnitCollection.
            DefaultDerived["USERDEFINED"] = IfcDerivedUnitEnum.USERDEFINED;
        }
        /// <summary>
        /// Names whose unit is an IfcUnitEnum entry, looked up in NamedUnitCollection.
        /// </summary>
        private void FillDefaultNamed()
        {
            DefaultNamed["IfcAbsorbedDoseMeasure"] = IfcUnitEnum.ABSORBEDDOSEUNIT;
            DefaultNamed["IfcAmountOfSubstanceMeasure"] = IfcUnitEnum.AMOUNTOFSUBSTANCEUNIT;
            DefaultNamed["IfcAreaMeasure"] = IfcUnitEnum.AREAUNIT;
            DefaultNamed["IfcDoseEquivalentMeasure"] = IfcUnitEnum.DOSEEQUIVALENTUNIT;
            DefaultNamed["IfcElectricCapacitanceMeasure"] = IfcUnitEnum.ELECTRICCAPACITANCEUNIT;
            DefaultNamed["IfcElectricChargeMeasure"] = IfcUnitEnum.ELECTRICCHARGEUNIT;
            DefaultNamed["IfcElectricConductanceMeasure"] = IfcUnitEnum.ELECTRICCONDUCTANCEUNIT;
            DefaultNamed["IfcElectricCurrentMeasure"] = IfcUnitEnum.ELECTRICCURRENTUNIT;
            DefaultNamed["IfcElectricResistanceMeasure"] = IfcUnitEnum.ELECTRICRESISTANCEUNIT;
            DefaultNamed["IfcElectricVoltageMeasure"] = IfcUnitEnum.ELECTRICVOLTAGEUNIT;
            DefaultNamed["IfcEnergyMeasure"] = IfcUnitEnum.ENERGYUNIT;
            DefaultNamed["IfcForceMeasure"] = IfcUnitEnum.FORCEUNIT;
            DefaultNamed["IfcFrequencyMeasure"] = IfcUnitEnum.FREQUENCYUNIT;
            DefaultNamed["IfcIlluminanceMeasure"] = IfcUnitEnum.ILLUMINANCEUNIT;
            DefaultNamed["IfcInductanceMeasure"] = IfcUnitEnum.INDUCTANCEUNIT;
            DefaultNamed["IfcLengthMeasure"] = IfcUnitEnum.LENGTHUNIT;
            DefaultNamed["IfcLuminousFluxMeasure"] = IfcUnitEnum.LUMINOUSFLUXUNIT;
            DefaultNamed["IfcLuminousIntensityMeasure"] = IfcUnitEnum.LUMINOUSINTENSITYUNIT;
            DefaultNamed["IfcMagneticFluxDensityMeasure"] = IfcUnitEnum.MAGNETICFLUXDENSITYUNIT;
            DefaultNamed["IfcMagneticFluxMeasure"] = IfcUnitEnum.MAGNETICFLUXUNIT;
            DefaultNamed["IfcMassMeasure"] = IfcUnitEnum.MASSUNIT;
            DefaultNamed["IfcPlaneAngleMeasure"] = IfcUnitEnum.PLANEANGLEUNIT;
            DefaultNamed["IfcPowerMeasure"] = IfcUnitEnum.POWERUNIT;
            DefaultNamed["IfcPressureMeasure"] = IfcUnitEnum.PRESSUREUNIT;
            DefaultNamed["IfcRadioActivityMeasure"] = IfcUnitEnum.RADIOACTIVITYUNIT;
            DefaultNamed["IfcSolidAngleMeasure"] = IfcUnitEnum.SOLIDANGLEUNIT;
            DefaultNamed["IfcThermodynamicTemperatureMeasure"] = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
            DefaultNamed["IfcTimeMeasure"] = IfcUnitEnum.TIMEUNIT;
            DefaultNamed["IfcVolumeMeasure"] = IfcUnitEnum.VOLUMEUNIT;
            // The same key exists in DefaultDerived, but this entry is reached first.
            DefaultNamed["USERDEFINED"] = IfcUnitEnum.USERDEFINED;
        }

        /// <summary>
        /// Checked before DefaultNamed. For names in both tables the enum is identical, so the
        /// result matches; the positive variants exist only here.
        /// </summary>
        private void FillDefaultMeasures()
        {
            // The positive variant shares the length unit, so both length names return the same
            // code.
            DefaultMeasures["IfcPositiveLengthMeasure"] = IfcUnitEnum.LENGTHUNIT;
            DefaultMeasures["IfcLengthMeasure"] = IfcUnitEnum.LENGTHUNIT;
            DefaultMeasures["IfcVolumeMeasure"] = IfcUnitEnum.VOLUMEUNIT;
            DefaultMeasures["IfcMassMeasure"] = IfcUnitEnum.MASSUNIT;
            DefaultMeasures["IfcAreaMeasure"] = IfcUnitEnum.AREAUNIT;
            DefaultMeasures["IfcTimeMeasure"] = IfcUnitEnum.TIMEUNIT;
            DefaultMeasures["IfcSolidAngleMeasure"] = IfcUnitEnum.SOLIDANGLEUNIT;
            DefaultMeasures["IfcThermodynamicTemperatureMeasure"] = IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT;
            // The positive variant resolves to the plane angle unit, like IfcPlaneAngleMeasure
            // below.
            DefaultMeasures["IfcPositivePlaneAngleMeasure"] = IfcUnitEnum.PLANEANGLEUNIT;
            DefaultMeasures["IfcPlaneAngleMeasure"] = IfcUnitEnum.PLANEANGLEUNIT;
            DefaultMeasures["IfcElectricCurrentMeasure"] = IfcUnitEnum.ELECTRICCURRENTUNIT;
            DefaultMeasures["IfcAmountOfSubstanceMeasure"] = IfcUnitEnum.AMOUNTOFSUBSTANCEUNIT;
            DefaultMeasures["IfcLuminousIntensityMeasure"] = IfcUnitEnum.LUMINOUSINTENSITYUNIT;
        }
    }
}
