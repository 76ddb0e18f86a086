/*
 * Turns the flags of a feature response into a list of Feature values, treating a null flag like
 * false. The first projection collects the flags and adds AudioAndVideo when either door-spy
 * feature is on. The second projection replaces an empty list with AudioAndVideo alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using IPClient.Interfaces;
using IPClient.Model;

namespace quadaRa.Core.Services.Api
{
    public static class ApiDataExtensions
    {
        public static IObservable<List<Feature>> EvaluateFeatures(this IObservable<FeatureResponse> source)
        {
            return source.Select(x =>
            {
                var result = new List<Feature>();
                if (x.SipCalls.HasValue)
                {
                    if (x.SipCalls.Value)
                    {
                        result.Add(Feature.AudioAndVideo);
                    }
                }

                if (x.DoorOpenerInDoorSpy.HasValue)
                {
                    if (x.DoorOpenerInDoorSpy.Value)
                    {
                        result.Add(Feature.OpenDoorInDoorspy);
                    }
                }

                if (x.DoorSpy.HasValue)
                {
                    if (x.DoorSpy.Value)
                    {
                        result.Add(Feature.Doorspy);
                    }
                }
                // Example: DoorSpy true and SipCalls false give [Doorspy, AudioAndVideo]. With
                // SipCalls also true the list is [AudioAndVideo, Doorspy], and the Contains check
                // prevents a duplicate.
                if (result.Contains(Feature.Doorspy) || result.Contains(Feature.OpenDoorInDoorspy))
                {
                    //doorspy ist nur in verbindung mit sip möglich
                    if (!result.Contains(Feature.AudioAndVideo))
                    {
                        result.Add(Feature.AudioAndVideo);
                    }
                }

                // PacketBox is checked after the door-spy rule, so a parcel box alone does not add
                // AudioAndVideo.
                if (x.PacketBox.HasValue)
                {
                    if (x.PacketBox.Value)
                    {
                        result.Add(Feature.Parcelbox);
                    }
                }
                return result;
            }).Select(features =>
            {
                //Legacy support: if no features have been loaded, it's an old version of IPClientAPI
                if (features.Count == 0)
                {
                    // A response in which every flag is false or null also ends up here, because
                    // it yields an empty list too.
                    return new List<Feature> {Feature.AudioAndVideo};
                }
                return features;
            });
        }
    }
}
