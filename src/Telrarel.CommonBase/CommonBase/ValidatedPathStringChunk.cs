/*
 * One run produced by ExamineStringPathSafeAsSingleByteChars: its text, and whether all its
 * characters are at or below U+00FF. The constructor is internal, so only this assembly creates
 * runs. Equality compares both text and flag.
 */
using System;
using System.Linq;

namespace Telrarel.CommonBase
{
    public class ValidatedPathStringChunk
    {

        internal ValidatedPathStringChunk(string chunk, bool isValid)
        {
            this.Chunk = chunk;
            this.IsValid = isValid;
        }

        public string Chunk { get; protected set; }
        public bool IsValid { get; protected set; }
        public bool IsIssue => !IsValid;
        public ValidatedPathStringChunk TContentsOrException => this;

        /// <summary>
        /// The exception that tells of an issue chunk, or null for a valid one.
        /// </summary>
        public Exception DataOrException()
        {
            // For an invalid run "xy" the message reads characters above U+00FF in "xy".
            return IsValid ? null : new ArgumentException($"characters above U+00FF in \"{Chunk}\"");
        }

        public override bool Equals(object obj)
        {
            if (obj is ValidatedPathStringChunk other)
            {
                return string.Equals(this.Chunk, other.Chunk) && bool.Equals(this.IsValid, other.IsValid);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // A null chunk hashes as zero, so the flag alone decides the hash in that case.
            return (this.Chunk?.GetHashCode() ?? 0) ^ (this.IsValid.GetHashCode());
        }

    }
}
