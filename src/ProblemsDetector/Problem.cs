/*
 * A stored, serializable record of one detected problem: its kind (ProblemId), where it happened
 * (ServerId, CameraId), when (TimeUtc) and the arguments its description is formatted with. The
 * detectors build it with the six-argument constructor and a fresh Id, and the database supplies
 * AutoIncId. GetLocalizedDescription turns it into text for a locale, and Equals compares every
 * field, including the arguments.
 */
using System;
using MiroNex.Common;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiroNex.ProblemsDetector
{
#pragma warning disable CS0660
#pragma warning disable CS0661
    [Serializable]
    [Index(nameof(AutoIncId), nameof(CameraId), nameof(ServerId), nameof(ProblemId), nameof(NotLocalizedArgs), nameof(Id), nameof(TimeUtc))]
    public class Problem : IEquatable<Problem>
    {
        public Problem(Guid problemId, object[] notLocalizedArgs, Guid serverId, DateTime timeUtc, Guid id, Guid cameraId)
        {
            ProblemId = problemId;
            NotLocalizedArgs = notLocalizedArgs;
            ServerId = serverId;
            TimeUtc = timeUtc;
            Id = id;
            CameraId = cameraId;
        }

        /// <summary>
        /// Leaves all properties at their defaults, e.g. for Entity Framework Core, which can fill
        /// them through the setters.
        /// </summary>
        public Problem()
        {
        }

        public Problem(Guid problemId, object[] notLocalizedArgs)
        {
            ProblemId = problemId;
            NotLocalizedArgs = notLocalizedArgs;
        }

        /// <summary>
        /// Primary key generated by the database on insert, so it is 0 on a newly built problem
        /// until that problem is saved.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long AutoIncId { get; set; }

        public Guid CameraId { get; set; }
        public Guid ServerId { get; set; }
        public Guid ProblemId { get; set; }
        public object[] NotLocalizedArgs { get; set; }
        public Guid Id { get; set; }
        public DateTime TimeUtc { get; set; }

        public string GetLocalizedDescription(string locale)
        {
            // An unknown locale falls back to the "en" descriptions.
            if (!ProblemsLocalization.TranslatedDescriptionsDictionary.TryGetValue(locale, out var descriptions))
                descriptions = ProblemsLocalization.TranslatedDescriptionsDictionary["en"];//default

            var problemDescription = descriptions[ProblemId];
            // E.g. a description "{0} on {1} failed" with arguments ["Cam1", "Server A"] gives
            // "Cam1 on Server A failed"; null arguments return the text unformatted, braces
            // included.
            return NotLocalizedArgs == null ? problemDescription : string.Format(problemDescription, NotLocalizedArgs);
        }

        public bool Equals(Problem other)
        {
            if (!AutoIncId.Equals(other.AutoIncId)) return false;
            if (!Id.Equals(other.Id)) return false;
            if (!CameraId.Equals(other.CameraId)) return false;
            if (!ServerId.Equals(other.ServerId)) return false;
            if (!TimeUtc.Equals(other.TimeUtc)) return false;
            if (!ProblemId.Equals(other.ProblemId)) return false;
            // If both arrays are null they count as equal, and if only one is null they are
            // unequal; otherwise the arguments are compared pairwise with object.Equals.
            if (NotLocalizedArgs == null || other.NotLocalizedArgs == null) return NotLocalizedArgs == other.NotLocalizedArgs;
            if (NotLocalizedArgs.Length != other.NotLocalizedArgs.Length) return false;

            for(int i = 0; i < NotLocalizedArgs.Length; i++)
            {
                if (!Equals(NotLocalizedArgs[i], other.NotLocalizedArgs[i])) return false;
            }

            return true;
        }
    }
}
