namespace Da
{
    public static partial class Helpers
    {
        /// <summary>A constraint as P6 abbreviates its kind: ASAP, SO, FO, MSO, MFO, ALAP; an early or late date constraint as its dates.</summary>
        public static string printConstraintAbbrev(Drarotro.ActivityConstraint constraint) => constraint.Tag switch
        {
            0 => "ASAP",
            1 => "SO",
            2 => "FO",
            3 => "MSO",
            4 => "MFO",
            7 => "ALAP",
            _ => constraint.ToString(),
        };

        /// <summary>A constraint with its date: "Start On 8-Jan-24 08:00"; the kind alone where it has none.</summary>
        public static string printConstraint(Drarotro.ActivityConstraint constraint) => constraint switch
        {
            Drarotro.ActivityConstraint.StartOn c => "Start On " + Da.Shared.Helpers.getP6DateOrDateTimeString(c.Item),
            Drarotro.ActivityConstraint.FinishOn c => "Finish On " + Da.Shared.Helpers.getP6DateOrDateTimeString(c.Item),
            Drarotro.ActivityConstraint.MandatoryStart c => "Mandatory Start " + Da.Shared.Helpers.getP6DateOrDateTimeString(c.Item),
            Drarotro.ActivityConstraint.MandatoryFinish c => "Mandatory Finish " + Da.Shared.Helpers.getP6DateOrDateTimeString(c.Item),
            _ when constraint.Tag == 0 => "As Soon As Possible",
            _ when constraint.Tag == 7 => "As Late As Possible",
            _ => constraint.ToString(),
        };
    }
}
