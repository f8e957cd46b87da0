/*
 * Carries the outcome of an attack as a success flag and a message, can be sent over Netcode for
 * GameObjects, and supplies a fixed set of named outcomes. Equality compares both fields, so a
 * result read from the network matches the named instance with the same flag and text.
 */
using System;
using Unity.Collections;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    public struct AttackResult : INetworkSerializable
    {
        private bool _isSuccess;
        private string _message;

        public readonly bool IsSuccess => _isSuccess;
        public readonly string Message => _message.ToString();

        public AttackResult(bool isSuccess, string message)
        {
            _isSuccess = isSuccess;
            _message = message;
        }

        /// <summary>
        /// Success and Hit are the only named outcomes with IsSuccess set; every other one reports
        /// failure.
        /// </summary>
        public static readonly AttackResult Success = new(true, "Attack launched successfully.");
        public static readonly AttackResult Failure = new(false, "Attack failed due to an unknown error.");
        public static readonly AttackResult Unknown = new(false, "Attack result is unknown.");
        public static readonly AttackResult InvalidWeapon = new(false, "The specified weapon is invalid.");
        public static readonly AttackResult InvalidTargetPlayer = new(false, "The target player is invalid.");
        public static readonly AttackResult InvalidTile = new(false, "The target tile is invalid.");
        public static readonly AttackResult NoRockets = new(false, "No rockets available in the silo.");
        public static readonly AttackResult CannotAttackOwnPlanet = new(false, "Cannot attack your own planet.");
        public static readonly AttackResult Canceled = new(false, "Attack was cancelled.");
        public static readonly AttackResult Hit = new(true, "Attack hit the target!");

        /// <summary>
        /// Writes the flag first, then the message as a FixedString64Bytes, and the reader reads in
        /// that same order; on read, a new managed string is built from the fixed string.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref _isSuccess);
            if (serializer.IsReader)
            {
                var messageFixedStr = new FixedString64Bytes();
                serializer.SerializeValue(ref messageFixedStr);
                _message = messageFixedStr.ToString();
            }
            else
            {
                var messageFixedStr = new FixedString64Bytes(_message);
                serializer.SerializeValue(ref messageFixedStr);
            }
        }

        public override readonly string ToString()
        {
            return Message;
        }

        #region Overrides

        public static bool operator ==(AttackResult a, AttackResult b)
        {
            // Compares by value, not identity: Success and Hit are both successful but differ in
            // text, so they are unequal.
            return a.IsSuccess == b.IsSuccess && a.Message == b.Message;
        }
        public static bool operator !=(AttackResult a, AttackResult b)
        {
            return !(a == b);
        }
        public override readonly bool Equals(object obj)
        {
            if (obj is AttackResult other)
            {
                return this == other;
            }
            return false;
        }
        public override readonly int GetHashCode()
        {
            // Hashes the same two values that equality compares, so equal results hash alike.
            return HashCode.Combine(IsSuccess, Message);
        }
        #endregion
    }
}
