/*
 * Records what a device reports about its radio capabilities from signaling messages, then checks
 * those reports against the cell setup under test; several checks stop the test by throwing
 * TestAbortException. The EMM attach request handler stores two boolean flags. The two RRC
 * UECapabilityInformation handlers decode the embedded per-RAT containers into EUTRA, NR and MR-DC
 * capability objects, held in private properties. The Check methods only read that stored state,
 * so the handlers must run for the matching messages first; until then the flags stay false and
 * the capability objects stay null. CheckNrBandSupport calls CheckSaNrBandSupport, which in turn
 * calls the bandwidth check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelreFen.Contest.CmxPerf.Interfaces.ContestServices;
using VelreFen.Contest.CmxPerf.Lbs.Common.HelperInterfaces;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Exception;
using VelreFen.Contest.CmxPerf.Lbs.Common.Signaling.Litseners;
using VelreFen.Contest.CmxPerf.Lbs.PropertyContainer;
using VelreFen.Contest.CommonTypes;
using VelreFen.Mrt.DeviceApi.SharedLib.Logging;
using mddb_eps_nas_all;

namespace VelreFen.Contest.CmxPerf.Lbs.Common.Signaling
{
    /// <summary>
    /// Keeps capability state across calls. Handlers overwrite it in place and nothing here resets
    /// it, so values from earlier messages persist until a later message replaces them.
    /// </summary>
    public class UeCapabilityHandler
    {
        /// <summary>
        /// Only its DapiIpAddress is read, to decide whether the signaling handlers act at all.
        /// </summary>
        private readonly ILbsCommonServiceProvider commonServiceProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="UeCapabilityHandler"/> class.
        /// </summary>
        /// <param name="commonServiceProvider">ILbsCommonServiceProvider.</param>
        public UeCapabilityHandler(ILbsCommonServiceProvider commonServiceProvider)
        {
            this.commonServiceProvider = commonServiceProvider;
        }

        /// <summary>
        /// Set from the DCNR bit of UE network capability octet 9; read by CheckDcnrSupport.
        /// </summary>
        private bool AttachRequestDualConnOfEutraWithNrCap { get; set; }

        /// <summary>
        /// Set from the LCS VA capability bit of the EPS mobile station classmark 2; stays false if
        /// that element never arrives.
        /// </summary>
        private bool AttachRequestLocationCapabilitySupport { get; set; }

        /// <summary>
        /// Decoded from an eutra RAT container by either DecodeRatCapabilities overload and null
        /// until one arrives; read by CheckEndcSupport and CheckNrBandSupport.
        /// </summary>
        private mddb_lterrcasn1._UE_EUTRA_Capability UeUtraCapability { get; set; }

        /// <summary>
        /// Decoded from an nr RAT container; supplies supportedBandListNR for the SA band and
        /// bandwidth checks.
        /// </summary>
        private mddb_nrrrcasn1._UE_NR_Capability UeNrCapability { get; set; }

        /// <summary>
        /// Decoded from an eutra_nr RAT container; supplies the MR-DC band combination list.
        /// </summary>
        private mddb_nrrrcasn1._UE_MRDC_Capability UeMrdcCapability { get; set; }

        /// <summary>
        /// Handles the EmmAttachRequest event. Look for DualConnOfEutraWithNrCap in the EmmAttachRequest.
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="args">EmmAttachRequest.</param>
        /// <exception cref="ArgumentNullException">Thrown if any arg is NULL.</exception>
        public void HandleEmmMsgAttachRequest(object sender, PeerMsgEventArgs<_EmmMsgAttachRequest> args)
        {
            // When the device API address is the loopback address the whole handler is skipped:
            // both flags keep their values and a null args is not rejected.
            if (commonServiceProvider.DapiIpAddress != "127.0.0.1")
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args), "args is null in UeCapabilityHandler.HandleEmmMsgAttachRequest");
                }

                var emmAttachRequest = args.PeerMessage;

                DslTrace.Information("Received EmmAttachRequest.MsNetworkCapability", nameof(HandleEmmMsgAttachRequest));

                // Octet 9 is optional; when it is absent the DCNR flag keeps its previous value
                // rather than being reset.
                if (emmAttachRequest.UeNetworkCapabilityLV.isActive_Octet9())
                {
                    // The bit is read as 0 or 1, and only 1 counts as support.
                    AttachRequestDualConnOfEutraWithNrCap = emmAttachRequest.UeNetworkCapabilityLV.Octet9.DCNR.get() == 1;
                    DslTrace.Information($"Received EmmAttachRequest.DualConnOfEutraWithNrCap : {AttachRequestDualConnOfEutraWithNrCap}", nameof(HandleEmmMsgAttachRequest));
                }
                else
                {
                    DslTrace.Information("Received EmmAttachRequest without UeNetworkCapabilityLV.Octet9", nameof(HandleEmmMsgAttachRequest));
                }

                // Classmark 2 is an optional TLV; without it the location flag keeps its previous
                // value.
                if (emmAttachRequest.isActive_EpsMobileStationClassmark2TLV())
                {
                    AttachRequestLocationCapabilitySupport = emmAttachRequest.EpsMobileStationClassmark2TLV.MobileStationClassmark2LV.LcsVaCapability.get() == 1;
                    DslTrace.Information($"Received EmmAttachRequest.LcsVaCapability : {AttachRequestLocationCapabilitySupport}", nameof(HandleEmmMsgAttachRequest));
                }
                else
                {
                    DslTrace.Information("Received EmmAttachRequest without EpsMobileStationClassmark2TLV", nameof(HandleEmmMsgAttachRequest));
                }
            }
        }


        /// <summary>
        /// Handles UE capability if Device is asking for capability
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="args">PeerMsgEventArgs &lt; _UECapabilityInformation &gt; args.</param>
        /// <exception cref="ArgumentNullException">args is null in UeCapabilityHandler.HandleRrcPeerMsg</exception>
        public void HandleRrcPeerMsg(object sender, PeerMsgEventArgs<mddb_lterrcasn1._UECapabilityInformation> args)
        {
            // Same loopback gate as the attach handler: on loopback nothing is decoded and a null
            // args is not rejected.
            if (commonServiceProvider.DapiIpAddress != "127.0.0.1")
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args), "args is null in UeCapabilityHandler.HandleRrcPeerMsg");
                }

                // Goes to the LTE RRC overload, which can fill any of the three capability
                // properties depending on the RAT types in the container list.
                DecodeRatCapabilities(args.PeerMessage);
            }
        }

        /// <summary>
        /// Handles UE capability if Device is asking for capability
        /// </summary>
        /// <param name="sender">event sender.</param>
        /// <param name="args">PeerMsgEventArgs &lt; _UECapabilityInformation &gt; args.</param>
        /// <exception cref="ArgumentNullException">args is null in UeCapabilityHandler.HandleRrcPeerMsg</exception>
        public void HandleRrcPeerMsg(object sender, PeerMsgEventArgs<mddb_nrrrcasn1._UECapabilityInformation> args)
        {
            if (commonServiceProvider.DapiIpAddress != "127.0.0.1")
            {
                if (args == null)
                {
                    throw new ArgumentNullException(nameof(args), "args is null in UeCapabilityHandler.HandleRrcPeerMsg");
                }

                // Goes to the NR RRC overload; an NR message can also carry an eutra container, so
                // UeUtraCapability may be set from here too.
                DecodeRatCapabilities(args.PeerMessage);
            }
        }

        /// <summary>
        /// Checks the dcnr support.
        /// </summary>
        /// <exception cref="TestAbortException">EmmAttachRequest.DualConnOfEutraWithNrCap not supported</exception>
        public void CheckDcnrSupport()
        {
            // The flag defaults to false, so calling this before an attach request with octet 9
            // has been handled aborts the test.
            if (!AttachRequestDualConnOfEutraWithNrCap)
            {
                DslTrace.Error("EmmAttachRequest.DualConnOfEutraWithNrCap not supported", nameof(CheckDcnrSupport));
                throw new TestAbortException("EmmAttachRequest.DualConnOfEutraWithNrCap not supported");
            }

            DslTrace.Information("EmmAttachRequest.DualConnOfEutraWithNrCap supported", nameof(CheckDcnrSupport));
        }

        /// <summary>
        /// Checks the location capability support.
        /// </summary>
        public void CheckLocationCapabilitySupport()
        {
            // Unlike the DCNR check, a false flag here is only logged as an error and nothing is
            // thrown, so execution continues.
            if (!AttachRequestLocationCapabilitySupport)
            {
                DslTrace.Error("EmmAttachRequest.LcsVaCapability not supported", nameof(CheckLocationCapabilitySupport));
            }

            DslTrace.Information("EmmAttachRequest.LcsVaCapability supported", nameof(CheckLocationCapabilitySupport));
        }

        /// <summary>
        /// Checks the ENDC support.
        /// </summary>
        /// <exception cref="TestAbortException">
        /// Device is not sending ENDC Support or CapInfo is wrong in UECapabilityInformation
        /// or
        /// Device doesn't support ENDC in UECapabilityInformation
        /// </exception>
        public void CheckEndcSupport()
        {
            var ueEutraCapability = this.UeUtraCapability;
            // The EN-DC field sits at the end of a long chain of non-critical extensions; the
            // null-conditional operators turn a null capability or any absent extension level into
            // null.
            var endcResult = ueEutraCapability?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?
                .nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.
                     nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.
                         nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.irat_ParametersNR_r15?.en_DC_r15;

            // Null covers both a capability message that never arrived and a device that leaves
            // out the optional field.
            if (endcResult == null)
            {
                DslReport.Error("Device is not sending ENDC Support or CapInfo is wrong in UECapabilityInformation");
                throw new TestAbortException("Device is not sending ENDC Support or CapInfo is wrong in UECapabilityInformation");
            }
            else if (endcResult.get() == 0)
            {
                // Reached only when the enumeration index is 0, which this code treats as EN-DC
                // support; any other index aborts below without a report entry.
                DslTrace.Information("Device support ENDC in UECapabilityInformation", nameof(CheckEndcSupport));
            }
            else
            {
                throw new TestAbortException("Device doesn't support ENDC in UECapabilityInformation");
            }
        }

        /// <summary>
        /// Checks the nr band support.
        /// </summary>
        /// <param name="nrCellSettingsCommon">The nr cell settings common.</param>
        /// <exception cref="TestAbortException">
        /// supportedBandListNrR15 is not found in UE Capability
        /// or
        /// NR Band combination list is empty in UE Capability
        /// or
        /// NR Band {bandUnderTest} not supported in UE Capability
        /// </exception>
        public void CheckNrBandSupport(ICellConfigurationWithPath<ICellSettingsCommon> nrCellSettingsCommon)
        {
            // Band number of the configured NR cell, e.g. 78. A value of 0 is never looked up, so
            // it always ends in the not-supported abort.
            var bandUnderTest = nrCellSettingsCommon.AsNr.Band.BandNumber;
            var ueEutraCapability = this.UeUtraCapability;
            var nrBandList = new List<int>();
            var nrb = false;
            // Reads the IRAT NR parameters from the same extension chain as CheckEndcSupport, one
            // level above en_DC_r15.
            var en_DcR15 = ueEutraCapability?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?
                .nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.
                     nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.
                         nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.nonCriticalExtension?.irat_ParametersNR_r15;

            // A missing parameters block and an inactive optional band list both abort before any
            // band is collected.
            if (ReferenceEquals(en_DcR15, null) == false && en_DcR15.isActive_supportedBandListEN_DC_r15())
            {
                var supportedBandListNrR15 = en_DcR15.supportedBandListEN_DC_r15;
                DslTrace.Information("Nr Bands Found in UE Capability :", nameof(CheckNrBandSupport));
                // Collects the EN-DC band numbers in list order, e.g. entries for bands 41 and 78
                // give [41, 78].
                for (var bandCounter = 0; bandCounter < supportedBandListNrR15.getElementCount(); bandCounter++)
                {
                    var nrBand = supportedBandListNrR15.value(bandCounter).bandNR_r15.value;
                    nrBandList.Add(nrBand);
                }
            }
            else
            {
                DslTrace.Error("supportedBandListNrR15 is not found in UE Capability", nameof(CheckNrBandSupport));
                throw new TestAbortException("supportedBandListNrR15 is not found in UE Capability");
            }

            // A band list that is active but has zero length aborts here.
            if (!nrBandList.IsNullOrEmpty())
            {
                if (bandUnderTest != 0)
                {
                    // Linear membership test: with [41, 78] and band 78, nrb becomes true.
                    nrb = nrBandList.Contains(bandUnderTest);
                }
            }
            else
            {
                DslTrace.Error("NR Band combination list is empty in UE Capability", nameof(CheckNrBandSupport));
                throw new TestAbortException("NR Band combination list is empty in UE Capability");
            }

            if (nrb)
            {
                DslTrace.Information($"NR Band {bandUnderTest} supported in UE Capability", nameof(CheckNrBandSupport));
                // Passing the EN-DC check is not enough; the same band must also appear in the NR
                // capability, which is checked next.
                this.CheckSaNrBandSupport(nrCellSettingsCommon);
            }
            else
            {
                throw new TestAbortException($"NR Band {bandUnderTest} not supported in UE Capability");
            }
        }

        /// <summary>
        /// Checks the SA nr band support.
        /// </summary>
        /// <param name="nrCellSettingsCommon">The nr cell settings common.</param>
        /// <exception cref="TestAbortException">
        /// supportedBandListNR is not Found in UE Capability
        /// or
        /// NR Band List is empty in UE Capability
        /// or
        /// NR Band {bandUnderTest} not supported in UE Capability
        /// </exception>
        public void CheckSaNrBandSupport(ICellConfigurationWithPath<ICellSettingsCommon> nrCellSettingsCommon)
        {
            var bandUnderTest = nrCellSettingsCommon.AsNr.Band.BandNumber;
            var nrBandList = new List<int>();
            var nrb = false;
            // Null if no nr container has been decoded or the RF parameters lack the band list.
            if (UeNrCapability?.rf_Parameters?.supportedBandListNR != null)
            {
                var supportedBandListNr = UeNrCapability.rf_Parameters.supportedBandListNR;
                DslTrace.Information("Nr Bands Found in UE Capability :", nameof(CheckSaNrBandSupport));
                // The list is built in the same order as supportedBandListNR.
                // CheckNrBandwidthSupport relies on this to map a band back to its entry by index.
                for (var bandCounter = 0; bandCounter < supportedBandListNr.getElementCount(); bandCounter++)
                {
                    var nrBand = supportedBandListNr.value(bandCounter).bandNR.value;
                    nrBandList.Add(nrBand);
                }
            }
            else
            {
                DslTrace.Error("supportedBandListNR is not found in UE Capability", nameof(CheckSaNrBandSupport));
                throw new TestAbortException("supportedBandListNR is not found in UE Capability");
            }

            if (!nrBandList.IsNullOrEmpty())
            {
                if (bandUnderTest != 0)
                {
                    nrb = nrBandList.Contains(bandUnderTest);
                }
            }
            else
            {
                DslTrace.Error("NR Band list is empty in UE Capability", nameof(CheckSaNrBandSupport));
                throw new TestAbortException("NR Band list is empty in UE Capability");
            }

            if (nrb)
            {
                DslTrace.Information($"NR Band {bandUnderTest} supported in UE Capability", nameof(CheckSaNrBandSupport));
                // Passed by ref, though the callee reassigns neither the list nor the settings.
                this.CheckNrBandwidthSupport(ref nrBandList, bandUnderTest, ref nrCellSettingsCommon);
            }
            else
            {
                throw new TestAbortException($"NR Band {bandUnderTest} not supported in UE Capability");
            }
        }

        /// <summary>
        /// Checks NR-DC supported band Combination reported by UE for Given String.
        /// </summary>
        /// <param name="bandCombinationUnderTest">The band combination under test.</param>
        /// <exception cref="ArgumentNullException">bandCombinationUnderTest is null</exception>
        /// <exception cref="TestAbortException">
        /// supportedBandCombinationList is empty in UE Capability
        /// or
        /// MRDC Band combination list is empty in UE Capability
        /// or
        /// {bandCombinationUnderTest} is not supported by UE, Please check if UE Capability
        /// </exception>
        public void CheckMrdcBandCombinationSupport(string bandCombinationUnderTest)
        {
            if (bandCombinationUnderTest == null)
            {
                throw new ArgumentNullException(nameof(bandCombinationUnderTest), $"{nameof(bandCombinationUnderTest)} is null in UeCapabilityHandler.{nameof(CheckMrdcBandCombinationSupport)}");
            }

            // Receives one string per processed band entry, not one per combination, because the
            // join happens inside the inner loop.
            var mrdcUeCapStrings = new List<string>();
            // Starts true, but the loop below sets it false on every non-matching entry, so after
            // a non-empty list it is true only if some entry matched.
            var isMrdcUeCapSupported = true;
            // Carried across iterations: when a band entry adds nothing to mrdcBandList, the join
            // returns this previous string unchanged and it is added again.
            var mrdcBandCombinationString = string.Empty;

            // If no eutra_nr container was decoded, the list is null and the check aborts below
            // with TestAbortException.
            var supportedBandCombinationList = UeMrdcCapability?.rf_ParametersMRDC?.supportedBandCombinationList;

            if (supportedBandCombinationList != null)
            {
                // Each element is one band combination, and its bandList mixes EUTRA and NR
                // entries.
                for (var count = 0; count < supportedBandCombinationList.getElementCount(); count++)
                {
                    var mrdcBandList = new List<string>();
                    var totalBandList = supportedBandCombinationList.value(count).bandList;
                    for (var bandCount = 0; bandCount < totalBandList.getElementCount(); bandCount++)
                    {
                        if (totalBandList.value(bandCount).isActive_eutra())
                        {
                            // Only bands that declare an uplink bandwidth class are recorded, and
                            // they are always written with class A whatever the class value is;
                            // EUTRA band 3 becomes "B3A /".
                            if (totalBandList.value(bandCount).eutra.ca_BandwidthClassUL_EUTRA != null)
                            {
                                mrdcBandList.Add("B" + totalBandList.value(bandCount).eutra.bandEUTRA.value + "A" + " /");
                            }
                        }

                        if (totalBandList.value(bandCount).isActive_nr())
                        {
                            if (totalBandList.value(bandCount).nr.ca_BandwidthClassUL_NR != null)
                            {
                                // NR bands become n followed by the band and A, e.g. band 78 gives
                                // "n78A".
                                mrdcBandList.Add("n" + totalBandList.value(bandCount).nr.bandNR.value + "A");
                            }
                        }

                        // Joining after each band records growing prefixes: for bands 3 then 78
                        // this adds "B3A /" and then "B3A / n78A".
                        mrdcBandCombinationString = ParseMrdcBandCombinationStrings(ref mrdcBandList, mrdcBandCombinationString);
                        mrdcUeCapStrings.Add(mrdcBandCombinationString);
                    }
                }

                if (!mrdcUeCapStrings.IsNullOrEmpty())
                {
                    foreach (var bandcombination in mrdcUeCapStrings)
                    {
                        // The string under test must have the form first_second, e.g. "B3A_n78A";
                        // without an underscore, index 1 is out of range and
                        // IndexOutOfRangeException is thrown.
                        var getBandsSeparately = bandCombinationUnderTest.Split('_');
                        // Plain substring tests, so order does not matter: "B3A_n78A" matches "B3A
                        // / n78A" because each part occurs somewhere in it.
                        if (bandcombination.Contains(getBandsSeparately[0]) && bandcombination.Contains(getBandsSeparately[1]))
                        {
                            isMrdcUeCapSupported = true;

                            break;
                        }

                        isMrdcUeCapSupported = false;
                    }

                    if (isMrdcUeCapSupported)
                    {
                        DslTrace.Information($"{bandCombinationUnderTest} is supported by UE", nameof(CheckMrdcBandCombinationSupport));
                    }
                    else
                    {
                        DslTrace.Error($"{bandCombinationUnderTest} is not supported by UE, Please check if UE Capability", nameof(CheckMrdcBandCombinationSupport));
                        throw new TestAbortException($"{bandCombinationUnderTest} is not supported by UE, Please check if UE Capability");
                    }
                }
                else
                {
                    DslTrace.Error("MRDC Band combination list is empty in UE Capability", nameof(CheckMrdcBandCombinationSupport));
                    throw new TestAbortException("MRDC Band combination list is empty in UE Capability");
                }
            }
            else
            {
                DslReport.Error("supportedBandCombinationList is empty in UE Capability");
                throw new TestAbortException("supportedBandCombinationList is empty in UE Capability");
            }
        }

        /// <summary>
        /// Joins the entries with single spaces. For an empty list the loop never runs and the
        /// incoming string is returned as is; the ref list is not reassigned.
        /// </summary>
        private static string ParseMrdcBandCombinationStrings(ref List<string> BandList, string mrdcBandCombinationString)
        {
            for (var cnt = 0; cnt < BandList.Count; cnt++)
            {
                if (cnt == 0)
                {
                    mrdcBandCombinationString = BandList[cnt];
                }
                else
                {
                    mrdcBandCombinationString = mrdcBandCombinationString + " " + BandList[cnt];
                }
            }

            return mrdcBandCombinationString;
        }

        /// <summary>
        /// Only the r8 branch of the c1 choice is read; other critical extension variants are
        /// ignored without a log entry.
        /// </summary>
        private void DecodeRatCapabilities(mddb_lterrcasn1._UECapabilityInformation ueCapabilityInformation)
        {
            if (ueCapabilityInformation.criticalExtensions.isActive_c1() &&
                ueCapabilityInformation.criticalExtensions.c1.isActive_ueCapabilityInformation_r8())
            {
                var count = ueCapabilityInformation.criticalExtensions.c1.ueCapabilityInformation_r8
                    .ue_CapabilityRAT_ContainerList.getElementCount();

                // Containers are processed in order, and a later container of the same RAT type
                // replaces the property set by an earlier one.
                for (var counter = 0; counter < count; counter++)
                {
                    // A missing container or value yields null and leads to the warning branch
                    // instead of throwing.
                    var byteArray = ueCapabilityInformation.criticalExtensions?.c1?.ueCapabilityInformation_r8?
                        .ue_CapabilityRAT_ContainerList?.value(counter)?.ueCapabilityRAT_Container?.value
                        ?.ToByteArray();

                    if (byteArray != null)
                    {
                        var ratType = ueCapabilityInformation.criticalExtensions.c1.ueCapabilityInformation_r8
                            .ue_CapabilityRAT_ContainerList.value(counter).rat_Type.value;

                        if (ratType == mddb_lterrcasn1._RAT_Type.eutra)
                        {
                            // Uses the LTE RRC conversion for the EUTRA capability. The bit length
                            // passed to factory is the byte count times eight, e.g. 40 bytes give
                            // 320 bits.
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayLteRrcAsn1(
                                    byteArray);
                            UeUtraCapability = mddb_lterrcasn1._UE_EUTRA_Capability.factory(message, byteArray.Length * 8);
                        }
                        else if (ratType == mddb_lterrcasn1._RAT_Type.eutra_nr)
                        {
                            // The MR-DC capability is decoded with the NR RRC conversion, even
                            // when it arrives inside an LTE message.
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayNrRrcAsn1(
                                    byteArray);
                            UeMrdcCapability = mddb_nrrrcasn1._UE_MRDC_Capability.factory(message, byteArray.Length * 8);
                        }
                        else if (ratType == mddb_lterrcasn1._RAT_Type.nr)
                        {
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayNrRrcAsn1(
                                    byteArray);
                            UeNrCapability = mddb_nrrrcasn1._UE_NR_Capability.factory(message, byteArray.Length * 8);
                        }
                        else
                        {
                            // An unknown RAT type is reported but does not stop the loop.
                            DslReport.Error($"Undefined ue_CapabilityRAT_Container type {ratType}");
                        }
                    }
                    else
                    {
                        DslReport.Warning(
                            $"ueCapabilityRAT_Container for rat_type: {ueCapabilityInformation.criticalExtensions.c1.ueCapabilityInformation_r8.ue_CapabilityRAT_ContainerList.value(counter).rat_Type.value} does not contain any valid value");
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the LTE overload for an NR UECapabilityInformation, whose critical extensions
        /// have no c1 level.
        /// </summary>
        private void DecodeRatCapabilities(mddb_nrrrcasn1._UECapabilityInformation ueCapabilityInformation)
        {
            if (ueCapabilityInformation.criticalExtensions.isActive_ueCapabilityInformation())
            {
                var count = ueCapabilityInformation.criticalExtensions.ueCapabilityInformation.ue_CapabilityRAT_ContainerList.getElementCount();

                for (var counter = 0; counter < count; counter++)
                {
                    // Only the container and its value are null-checked here; the list entry
                    // itself is used directly.
                    var byteArray = ueCapabilityInformation.criticalExtensions.ueCapabilityInformation
                        .ue_CapabilityRAT_ContainerList.value(counter).ue_CapabilityRAT_Container?.value
                        ?.ToByteArray();

                    if (byteArray != null)
                    {
                        var ratType = ueCapabilityInformation.criticalExtensions.ueCapabilityInformation
                            .ue_CapabilityRAT_ContainerList.value(counter).rat_Type.value;

                        // The RAT type enum here is the NR RRC one, but it fills the same three
                        // properties as the LTE overload.
                        if (ratType == mddb_nrrrcasn1._RAT_Type.eutra)
                        {
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayLteRrcAsn1(
                                    byteArray);
                            UeUtraCapability = mddb_lterrcasn1._UE_EUTRA_Capability.factory(message, byteArray.Length * 8);
                        }
                        else if (ratType == mddb_nrrrcasn1._RAT_Type.eutra_nr)
                        {
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayNrRrcAsn1(
                                    byteArray);
                            UeMrdcCapability = mddb_nrrrcasn1._UE_MRDC_Capability.factory(message, byteArray.Length * 8);
                        }
                        else if (ratType == mddb_nrrrcasn1._RAT_Type.nr)
                        {
                            var message = VelreFen.Mrt.DeviceApi.SharedLib.MddbHelper.MddbDecodingHelper
                                .ToMddbByteArrayNrRrcAsn1(
                                    byteArray);
                            UeNrCapability = mddb_nrrrcasn1._UE_NR_Capability.factory(message, byteArray.Length * 8);
                        }
                        else
                        {
                            DslReport.Error($"Undefined ue_CapabilityRAT_Container type {ratType}");
                        }
                    }
                    else
                    {
                        DslReport.Warning(
                            $"ueCapabilityRAT_Container for rat_type: {ueCapabilityInformation.criticalExtensions.ueCapabilityInformation.ue_CapabilityRAT_ContainerList.value(counter).rat_Type.value} does not contain any valid value");
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the configured bandwidth is supported for the band; it only logs or
        /// reports and never throws.
        /// </summary>
        private void CheckNrBandwidthSupport(ref List<int> nrBandList, int bandUnderTest, ref ICellConfigurationWithPath<ICellSettingsCommon> nrCellSettingsCommon)
        {
            // 30 kHz spacing at 100 MHz is accepted without consulting the capability.
            if (nrCellSettingsCommon.AsNr.Scs == VelreFen.Contest.Technologies.Nr.NrSubcarrierSpacing.KHz30 &&
                nrCellSettingsCommon.AsNr.Bandwidth == VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz100)
            {
                DslTrace.Information($"{nrCellSettingsCommon.AsNr.Bandwidth} supported for NR Band {bandUnderTest} in UeNrCapability", nameof(CheckNrBandwidthSupport));
            }
            else if (UeNrCapability.rf_Parameters.supportedBandListNR.value(nrBandList.IndexOf(bandUnderTest)).isActive_channelBWs_DL_v1530())
            {
                // IndexOf finds the matching entry because nrBandList mirrors supportedBandListNR
                // order, and CheckSaNrBandSupport has already confirmed the band is present.
                var frequencyRangeBw = UeNrCapability.rf_Parameters.supportedBandListNR.value(nrBandList.IndexOf(bandUnderTest)).channelBWs_DL_v1530;
                string numeroligyCheck = null;
                // Only FR1 bandwidths are checked; for a band group whose name contains FR2, or
                // when fr1 is inactive, nothing is logged.
                if (!nrCellSettingsCommon.AsNr.BandGroup.ToString().Contains("FR2") && frequencyRangeBw.isActive_fr1())
                {
                    var fr1 = frequencyRangeBw.fr1;

                    // Picks the bitmap for the configured subcarrier spacing; any other spacing
                    // leaves it null, so the check below reports not supported.
                    if (nrCellSettingsCommon.AsNr.Scs == VelreFen.Contest.Technologies.Nr.NrSubcarrierSpacing.KHz15)
                    {
                        numeroligyCheck = fr1.scs_15kHz.value;
                    }
                    else if (nrCellSettingsCommon.AsNr.Scs == VelreFen.Contest.Technologies.Nr.NrSubcarrierSpacing.KHz30)
                    {
                        numeroligyCheck = fr1.scs_30kHz.value;
                    }
                    else if (nrCellSettingsCommon.AsNr.Scs == VelreFen.Contest.Technologies.Nr.NrSubcarrierSpacing.KHz60)
                    {
                        numeroligyCheck = fr1.scs_60kHz.value;
                    }
                    else
                    {
                        DslReport.Error($"Invalid FR1 NrSubcarrierSpacing {nrCellSettingsCommon.AsNr.Scs}");
                    }

                    // Maps each FR1 channel bandwidth to its character position in the bitmap
                    // string; a bandwidth missing from the table fails TryGetValue and is reported
                    // as not supported.
                    var index = new Dictionary<VelreFen.Contest.Technologies.Nr.NrChannelBandwidth, int>()
                    {
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz5, 0 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz10, 1 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz15, 2 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz20, 3 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz25, 4 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz30, 5 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz40, 6 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz50, 7 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz60, 8 },
                        { VelreFen.Contest.Technologies.Nr.NrChannelBandwidth.MHz80, 9 },
                    };

                    // A '1' at the mapped position means support: 20 MHz maps to position 3, so a
                    // bitmap starting "0001" reports it as supported.
                    if (numeroligyCheck != null && (index.TryGetValue(nrCellSettingsCommon.AsNr.Bandwidth, out var i) && (numeroligyCheck[i] == '1')))
                    {
                        DslTrace.Information($"{nrCellSettingsCommon.AsNr.Bandwidth} supported for SCS {nrCellSettingsCommon.AsNr.Scs} NR Band {bandUnderTest} in UeNrCapability", nameof(CheckNrBandwidthSupport));
                    }
                    else
                    {
                        DslReport.Error($"{nrCellSettingsCommon.AsNr.Bandwidth} not supported for SCS {nrCellSettingsCommon.AsNr.Scs} NR Band {bandUnderTest} in UeNrCapability");
                    }
                }
            }
            else
            {
                // Without the optional bandwidth list, the configured bandwidth is assumed to be
                // supported and is only traced.
                DslTrace.Information($" Active_channelBWs_DL_v1530 not present {nrCellSettingsCommon.AsNr.Bandwidth} must be supported for NR Band {bandUnderTest}", nameof(CheckNrBandwidthSupport));
            }
        }
    }
}
