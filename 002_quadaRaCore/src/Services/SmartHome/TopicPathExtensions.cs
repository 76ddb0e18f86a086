/*
 * Assigns and resolves slash-separated topic paths over the compartment tree. SetTopicPaths walks
 * the tree depth-first and builds each component's path from the ids of its enclosing
 * compartments. FindComponent splits a path and descends one compartment per segment until two
 * segments remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.SmartHome
{
    public static class TopicPathExtensions
    {
        public static void SetTopicPaths(this IEnumerable<ICompartment> compartments, string[] path)
        {
            foreach (var compartment in compartments)
            {
                // ToArray builds a fresh array for each compartment, so sibling compartments never
                // share a prefix. For example, path [home] with compartment floor1 gives a lamp in
                // it the path home/floor1/lamp.
                var currentPath = path.Append(compartment.Id).ToArray();

                if (compartment.Compartments != null)
                {
                    SetTopicPaths(compartment.Compartments, currentPath);
                }

                if (compartment.Components != null)
                    foreach (var component in compartment.Components)
                        component.TopicPath = String.Join("/", currentPath) + "/" + component.Id;
            }
        }

        public static IComponent FindComponent(this IEnumerable<ICompartment> compartments, string byTopicPath)
        {
            return FindComponent(compartments, byTopicPath.Split('/'));
        }

        public static IComponent FindComponent(this IEnumerable<ICompartment> compartments, string[] byTopicPath)
        {
            if (byTopicPath.Length == 0)
                return null;

            var compartmentId = byTopicPath[0];

            // With more than two segments, the first names a compartment to descend into, and only
            // the first compartment with that id is searched. Two segments are a compartment id
            // followed by a component id.
            if (byTopicPath.Length > 2)
            {
                foreach (var compartment in compartments)
                    if (compartment.Id == compartmentId)
                        return FindComponent(compartment.Compartments, byTopicPath.Skip(1).ToArray());
            }
            else
            {
                var componentId = byTopicPath[1];

                return compartments
                    .Where(compartment => compartment.Id == compartmentId)
                    .SelectMany(compartment => compartment.Components)
                    .FirstOrDefault(c => c.Id == componentId);
            }

            return null;
        }
    }
}
