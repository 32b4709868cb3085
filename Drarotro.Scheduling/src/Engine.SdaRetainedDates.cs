/*
 * Computes one activity's logical early start and finish under retained logic from its predecessor
 * relationships. Each relationship gets a driving date from the predecessor's remaining early
 * dates, actual dates, lags and calendar. The activity's start and finish each take the latest
 * such date, and external early start and suspension dates can raise the start further. Along the
 * way it writes each relationship's driving date and active flag, plus the activity's own
 * retained-ancestor flags and logical dates, into the output arrays. For the predecessor, it reads
 * actRemEarlyStarts, actRemEarlyFinishes, actLogicalEarlyStarts and actRetainedAncestorFlags, so
 * each predecessor must be processed before its successors.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using static Drarotro.Scheduling.Calendars;
using UtilFs;
using UtilFs.Collections;

namespace Drarotro.Scheduling{
public static partial class Engine{
/// <summary>
/// Returns (logical early start, logical early finish), where int.MinValue means nothing drives
/// that end; the same pair is also stored in the output arrays for this activity.
/// </summary>
[CompilationArgumentCounts(new int[]{1 , 1 , 1 , 1 , 1 })]
internal static System.ValueTuple</*logicalEarlyStart*/int, /*logicalEarlyFinish*/int> computeLogicalDatesSDARetainedLogic<a>(
Engine.Impulse impulse, 
UtilFs.Collections.TypedIndexArray<Engine.ActShiftingStatus> actImpulse, 
ScheduleInputs<a> schedule, 
ActivityInputs activity, 
ForwardPassOutput output){
// These start at int.MinValue so any relationship date raises them by max; with no driving
// relationship they stay at MinValue.
int logicalEarlyStartFromPreds=int.MinValue;
int logicalEarlyFinishFromPreds=int.MinValue;
bool hasRetainedStartPred=false;
bool hasRetainedFinishPred=false;
// A driving date later than this data date marks the relationship as driven by still-active work.
int inputDataDate=output.inputDataDate;
UtilFs.Collections.TypedIndexArray</*remLag*/int> remLags=schedule.remLags;
UtilFs.Collections.TypedIndexArray</*logicalDates*/int> relDates=output.relDrivingDates;
UtilFs.Collections.TypedIndexArray<ActivityRetainedAncestorFlags> actAncestorFlags=output.actRetainedAncestorFlags;
UtilFs.Collections.TypedIndexArray<bool> relDrivingDateIsActive=output.relDrivingDateIsActive;
UtilFs.Collections.TypedIndexArray<int> actLogicalEarlyStarts=output.actLogicalEarlyStarts;
//loop over preds
int predRelIndex=activity.predsOffset_activityType>>3;
bool hasNextPred=predRelIndex>=0;
while(hasNextPred){
RelationshipInputs predecessorRelationship=schedule.predecessorRelationships.rawArrayUnsafe[predRelIndex];
// The low 25 bits are the relationship index used for remLags, lags, relDates and
// relDrivingDateIsActive.
int relIndex=predecessorRelationship.exists_ignored_hasLag_unused_isFinal_relType_id&33554431;
// A relationship is evaluated only when its top bit is set and the next bit is clear; otherwise
// its stored date is reset to MinValue and marked inactive, so it contributes nothing.
if((predecessorRelationship.exists_ignored_hasLag_unused_isFinal_relType_id&unchecked((int)0xc0000000))!=int.MinValue){
relDates.rawArrayUnsafe[relIndex]=int.MinValue;
relDrivingDateIsActive.rawArrayUnsafe[relIndex]=false;
}else{
int relatedActIndex=predecessorRelationship.relatedId;
ActivityInputs pred=schedule.activities.rawArrayUnsafe[relatedActIndex];
// The predecessor's type comes from its own low 3 bits, and the relationship type from bits 25-26.
Drarotro.ActivityType actType=(Drarotro.ActivityType)(pred.predsOffset_activityType&7);
Drarotro.RelationshipType relType=(Drarotro.RelationshipType)((predecessorRelationship.exists_ignored_hasLag_unused_isFinal_relType_id>>25)&3);
//Change the recent past type based on activity type
Drarotro.RelationshipType recentPastRelType;
// A start milestone predecessor has links from its finish read from its start instead: FS becomes
// SS, reading its remaining early start. A finish milestone does the reverse.
if(actType == Drarotro.ActivityType.Start_Milestone){
if(relType == Drarotro.RelationshipType.Finish_To_Start){
recentPastRelType=Drarotro.RelationshipType.Start_To_Start;
}else{
if(relType == Drarotro.RelationshipType.Finish_To_Finish){
recentPastRelType=Drarotro.RelationshipType.Start_To_Finish;
}else{
recentPastRelType=relType;
}
}
}else{
if(actType == Drarotro.ActivityType.Finish_Milestone){
if(relType == Drarotro.RelationshipType.Start_To_Start){
recentPastRelType=Drarotro.RelationshipType.Finish_To_Start;
}else{
if(relType == Drarotro.RelationshipType.Start_To_Finish){
recentPastRelType=Drarotro.RelationshipType.Finish_To_Finish;
}else{
recentPastRelType=relType;
}
}
}else{
recentPastRelType=relType;
}
}
//Calculate what the remainding early dates would be for this relationship
int relRemEarlyDateRealTime;
bool relIsDrivenByActive;
// Bit 0x20000000 marks a lag; without one the driver date passes through unchanged.
bool hasLag=(predecessorRelationship.exists_ignored_hasLag_unused_isFinal_relType_id&0x20000000)!=0;
if(recentPastRelType == Drarotro.RelationshipType.Finish_To_Start || recentPastRelType == Drarotro.RelationshipType.Finish_To_Finish){
int driverRemEarlyDateRealTime=output.actRemEarlyFinishes.rawArrayUnsafe[relatedActIndex];
if(hasLag){
// Lags are applied on the predecessor's calendar.
ProcessedCalendar predcal=schedule.calendars.rawArrayUnsafe[pred.calendarId];
int remLag=remLags.rawArrayUnsafe[relIndex];
// Shifting flag 2 marks the predecessor's finish as shifted, which selects an endpoint-aware lag
// for the current impulse direction.
bool finishShifted=(actImpulse.rawArrayUnsafe[relatedActIndex].ShiftingFlags&2)!=0;
// For an unfinished predecessor, the remaining lag is applied to its remaining early finish, and
// the relationship always counts as active.
if(pred.actualFinishR == int.MaxValue){
int driverRemEarlyDateRealTime_1;
if(impulse == Impulse.Backward && finishShifted){
driverRemEarlyDateRealTime_1=applyLagWithFinishEndpoint(driverRemEarlyDateRealTime,remLag,predcal);
}else{
if(impulse == Impulse.Forward && finishShifted){
driverRemEarlyDateRealTime_1=applyLagWithStartEndpoint(driverRemEarlyDateRealTime,remLag,predcal);
}else{
driverRemEarlyDateRealTime_1=applyLag(driverRemEarlyDateRealTime,remLag,predcal);
}
}
relRemEarlyDateRealTime=driverRemEarlyDateRealTime_1;
relIsDrivenByActive=true;
}else{
int startAtt;
// For a finished predecessor, the endpoint variants are used only when the date equals one less
// than the real-time finish of the next working-time unit on its calendar; otherwise plain
// applyLag is used.
if(impulse == Impulse.Backward && finishShifted && predcal.ToRealTimeFinish(predcal.ToWorkingTime(driverRemEarlyDateRealTime)+1)-1==driverRemEarlyDateRealTime){
startAtt=applyLagWithFinishEndpoint(driverRemEarlyDateRealTime,remLag,predcal);
}else{
if(impulse == Impulse.Forward && finishShifted && predcal.ToRealTimeFinish(predcal.ToWorkingTime(driverRemEarlyDateRealTime)+1)-1==driverRemEarlyDateRealTime){
startAtt=applyLagWithStartEndpoint(driverRemEarlyDateRealTime,remLag,predcal);
}else{
startAtt=applyLag(driverRemEarlyDateRealTime,remLag,predcal);
}
}
// While this activity is unfinished, the date cannot precede the full lag from the predecessor's
// actual finish. For example, a full-lag date of 50 against startAtt 40 gives 50.
if(activity.actualFinishR == int.MaxValue){
int input;
// Flag 16 replaces the predecessor's actual finish with the period start data date.
if((pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&16)!=0){
input=schedule.periodStartDataDate;
}else{
input=pred.actualFinishR;
}
int startFromZero=applyLag(input,schedule.lags.rawArrayUnsafe[relIndex],predcal);
int driverDate;
if(startFromZero < startAtt){
driverDate=startAtt;
}
else{
driverDate=startFromZero;
}
relRemEarlyDateRealTime=driverDate;
// The relationship is active when its date lies beyond the data date or the predecessor itself
// inherits a retained finish.
relIsDrivenByActive=driverDate > inputDataDate || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedFinishPred;
}else{
relRemEarlyDateRealTime=startAtt;
relIsDrivenByActive=startAtt > inputDataDate || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedFinishPred;
}
}
}else{
// Without a lag, the remaining early finish drives directly; it stays active while the predecessor
// is unfinished or inherits a retained finish.
relRemEarlyDateRealTime=driverRemEarlyDateRealTime;
relIsDrivenByActive=pred.actualFinishR == int.MaxValue || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedFinishPred;
}
}else{
// With this option set, an SS link from a started predecessor is driven by its actual start plus
// the full lag, ignoring remaining dates.
if(recentPastRelType == Drarotro.RelationshipType.Start_To_Start && schedule.ignoreRetainedLogicForStartToStart && pred.actualStartR != int.MaxValue){
int predActualStart;
if((pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&8)!=0){
predActualStart=schedule.periodStartDataDate;
}else{
predActualStart=pred.actualStartR;
}
if(hasLag){
ProcessedCalendar predcal_1=schedule.calendars.rawArrayUnsafe[pred.calendarId];
relRemEarlyDateRealTime=applyLag(predActualStart,schedule.lags.rawArrayUnsafe[relIndex],predcal_1);
relIsDrivenByActive=relRemEarlyDateRealTime > inputDataDate;
}else{
relRemEarlyDateRealTime=predActualStart;
// Without a lag, an actual start never counts as active.
relIsDrivenByActive=false;
}
}else{
//do the SS/SF logic
int driverRemEarlyDateRealTime_6=output.actRemEarlyStarts.rawArrayUnsafe[relatedActIndex];
// In progress means started but not finished.
bool predIsInProgress=pred.actualStartR != int.MaxValue && pred.actualFinishR == int.MaxValue;
if(hasLag){
int remLag_1=remLags.rawArrayUnsafe[relIndex];
ProcessedCalendar predcal_2=schedule.calendars.rawArrayUnsafe[pred.calendarId];
//Check if predecessor activity is still in-progress.
if(predIsInProgress){
// The predecessor's logical early start was stored when it was processed.
int projStartRealTime=actLogicalEarlyStarts.rawArrayUnsafe[relatedActIndex];
int actualStart;
if((pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&8)!=0){
actualStart=schedule.periodStartDataDate;
}else{
actualStart=pred.actualStartR;
}
int startFromZero_9=applyLag(actualStart,schedule.lags.rawArrayUnsafe[relIndex],predcal_2);
bool startShifted=(actImpulse.rawArrayUnsafe[relatedActIndex].ShiftingFlags&1)!=0;
int transformedProjStartRealTime;
// A MinValue is kept as is rather than shifted by the lag, so the max below then picks the
// actual-start date.
if(projStartRealTime == int.MinValue){
transformedProjStartRealTime=int.MinValue;
}else{
if(impulse == Impulse.Backward && startShifted && predcal_2.ToRealTimeFinish(predcal_2.ToWorkingTime(projStartRealTime)+1)-1==projStartRealTime){
transformedProjStartRealTime=applyLagWithFinishEndpoint(projStartRealTime,remLag_1,predcal_2);
}else{
if(impulse == Impulse.Forward && startShifted && predcal_2.ToRealTimeFinish(predcal_2.ToWorkingTime(projStartRealTime)+1)-1==projStartRealTime){
transformedProjStartRealTime=applyLagWithStartEndpoint(projStartRealTime,remLag_1,predcal_2);
}else{
transformedProjStartRealTime=applyLag(projStartRealTime,remLag_1,predcal_2);
}
}
}
int startAttainment;
if(startFromZero_9 < transformedProjStartRealTime){
startAttainment=transformedProjStartRealTime;
}
else{
startAttainment=startFromZero_9;
}
relRemEarlyDateRealTime=startAttainment;
relIsDrivenByActive=startAttainment > inputDataDate || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedStartPred;
}else{
//Predecessor activity is not in-progress
bool naturalEndShifted=(actImpulse.rawArrayUnsafe[relatedActIndex].ShiftingFlags&4)!=0;
// For a predecessor that has not started, the remaining lag is applied to its remaining early
// start, and the relationship is always active.
if(pred.actualStartR == int.MaxValue){
//Not started yet, we have to consider its remaining early start date
int tmpDate_5;
if(impulse == Impulse.Backward && naturalEndShifted){
tmpDate_5=applyLagWithFinishEndpoint(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}else{
if(impulse == Impulse.Forward && naturalEndShifted){
tmpDate_5=applyLagWithStartEndpoint(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}else{
tmpDate_5=applyLag(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}
}
relRemEarlyDateRealTime=tmpDate_5;
relIsDrivenByActive=true;
}else{
//Already started and finished
int startAtt_1;
if(impulse == Impulse.Backward && naturalEndShifted && predcal_2.ToRealTimeFinish(predcal_2.ToWorkingTime(driverRemEarlyDateRealTime_6)+1)-1==driverRemEarlyDateRealTime_6){
startAtt_1=applyLagWithFinishEndpoint(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}else{
if(impulse == Impulse.Forward && naturalEndShifted && predcal_2.ToRealTimeFinish(predcal_2.ToWorkingTime(driverRemEarlyDateRealTime_6)+1)-1==driverRemEarlyDateRealTime_6){
startAtt_1=applyLagWithStartEndpoint(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}else{
startAtt_1=applyLag(driverRemEarlyDateRealTime_6,remLag_1,predcal_2);
}
}
// Same floor as the finish case, using the actual start (or period start data date when flag 8 is
// set) plus the full lag.
if(activity.actualFinishR == int.MaxValue){
int actualStart_2;
if((pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&8)!=0){
actualStart_2=schedule.periodStartDataDate;
}else{
actualStart_2=pred.actualStartR;
}
int input_2=applyLag(actualStart_2,schedule.lags.rawArrayUnsafe[relIndex],predcal_2);
int driverDate_3;
if(input_2 < startAtt_1){
driverDate_3=startAtt_1;
}
else{
driverDate_3=input_2;
}
relRemEarlyDateRealTime=driverDate_3;
relIsDrivenByActive=driverDate_3 > inputDataDate || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedStartPred;
}else{
relRemEarlyDateRealTime=startAtt_1;
relIsDrivenByActive=startAtt_1 > inputDataDate || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedStartPred;
}
}
}
}else{
// Without a lag, an in-progress predecessor drives from the later of its actual start and its
// logical early start; this is active only by inheritance, not by date.
if(predIsInProgress){
int activityATTStartDate;
if((pred.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&8)!=0){
activityATTStartDate=schedule.periodStartDataDate;
}else{
activityATTStartDate=pred.actualStartR;
}
int projStartRealTime_9=actLogicalEarlyStarts.rawArrayUnsafe[relatedActIndex];
int driverRemEarlyDateRealTime_18;
if(activityATTStartDate < projStartRealTime_9){
driverRemEarlyDateRealTime_18=projStartRealTime_9;
}
else{
driverRemEarlyDateRealTime_18=activityATTStartDate;
}
relRemEarlyDateRealTime=driverRemEarlyDateRealTime_18;
relIsDrivenByActive=actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedStartPred;
}else{
// Otherwise the remaining early start drives, active while the predecessor has not started or
// inherits a retained start.
relRemEarlyDateRealTime=driverRemEarlyDateRealTime_6;
relIsDrivenByActive=pred.actualStartR == int.MaxValue || actAncestorFlags.rawArrayUnsafe[relatedActIndex].HasRetainedStartPred;
}
}
}
}
// Stored per relationship in the output for later readers.
relDates.rawArrayUnsafe[relIndex]=relRemEarlyDateRealTime;
relDrivingDateIsActive.rawArrayUnsafe[relIndex]=relIsDrivenByActive;
//Calculate driven logical early date
switch(recentPastRelType){
case Drarotro.RelationshipType.Finish_To_Start:
case Drarotro.RelationshipType.Start_To_Start:
if(logicalEarlyStartFromPreds < relRemEarlyDateRealTime){
logicalEarlyStartFromPreds=relRemEarlyDateRealTime;
}
hasRetainedStartPred=hasRetainedStartPred || relIsDrivenByActive;
break;
default:
//Only FF/SF can drive logical early finish
if(logicalEarlyFinishFromPreds < relRemEarlyDateRealTime){
logicalEarlyFinishFromPreds=relRemEarlyDateRealTime;
}
hasRetainedFinishPred=hasRetainedFinishPred || relIsDrivenByActive;
break;
}
//END iteration of predecessor relationship
}
// Advance to the next relationship; the loop ends after the one flagged with bit 0x8000000.
predRelIndex++;
//break loop when no next pred index
hasNextPred=(predecessorRelationship.exists_ignored_hasLag_unused_isFinal_relType_id&0x8000000)==0;
}
//Integrate suspension/resume and external early start into logical early dates
if((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&2)!=0){
int date=schedule.activityExternalEarlyStarts[activity.id].Date;
if(logicalEarlyStartFromPreds < date){
logicalEarlyStartFromPreds=date;
}
hasRetainedStartPred=hasRetainedStartPred || date > inputDataDate;
}
// Flag 1 adds the second component of the suspend/resume dates as a further floor on the start.
if((activity.hasSuspension_hasExternalEarlyStart_isConstrained_wasStartedInFuture_wasFinishedInFuture_stableOnFinishMinutes_isDissolved_isExempt&1)!=0){
int date_1=schedule.activitySuspendResumeDates[activity.id].Item2;
if(logicalEarlyStartFromPreds < date_1){
logicalEarlyStartFromPreds=date_1;
}
hasRetainedStartPred=hasRetainedStartPred || date_1 > inputDataDate;
}
// The finish bit is set whenever the start bit is, so a successor reading only the finish bit
// still sees a retained start.
bool hasRetainedFinishFlag=hasRetainedStartPred || hasRetainedFinishPred;
// Stored before milestone folding; successors read these flags through actAncestorFlags.
actAncestorFlags.rawArrayUnsafe[activity.id]=new ActivityRetainedAncestorFlags((byte)((hasRetainedStartPred?2:0)|(hasRetainedFinishFlag?1:0)));
//calculating the logical early dates from driving dates of retained relationships;
int tmpFromPreds;
int tmpFromPreds_1;
// Milestones fold both ends into one date. A start milestone with start 100 and finish 120 gets
// start 120 and finish MinValue; a finish milestone keeps the later date as its finish instead.
switch((Drarotro.ActivityType)(activity.predsOffset_activityType&7)){
case Drarotro.ActivityType.Start_Milestone:
int projStartRealTime_11;
if(logicalEarlyStartFromPreds < logicalEarlyFinishFromPreds){
projStartRealTime_11=logicalEarlyFinishFromPreds;
}
else{
projStartRealTime_11=logicalEarlyStartFromPreds;
}
tmpFromPreds=projStartRealTime_11;
tmpFromPreds_1=int.MinValue;
break;
case Drarotro.ActivityType.Finish_Milestone:
tmpFromPreds=int.MinValue;
int projStartRealTime_12;
if(logicalEarlyStartFromPreds < logicalEarlyFinishFromPreds){
projStartRealTime_12=logicalEarlyFinishFromPreds;
}
else{
projStartRealTime_12=logicalEarlyStartFromPreds;
}
tmpFromPreds_1=projStartRealTime_12;
break;
default:
tmpFromPreds=logicalEarlyStartFromPreds;
tmpFromPreds_1=logicalEarlyFinishFromPreds;
break;
}
int logicalEarlyStartFromPreds_3=tmpFromPreds;
int logicalEarlyFinishFromPreds_3=tmpFromPreds_1;
// Successors with SS links read this logical early start back through actLogicalEarlyStarts.
output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id]=logicalEarlyStartFromPreds_3;
output.actLogicalEarlyFinishes.rawArrayUnsafe[activity.id]=logicalEarlyFinishFromPreds_3;
return new System.ValueTuple<int,int>(logicalEarlyStartFromPreds_3,logicalEarlyFinishFromPreds_3);
}
}
}
