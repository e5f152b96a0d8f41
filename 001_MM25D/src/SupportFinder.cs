using System;
using System.Collections.Generic;
using BEPUphysics.Collidables;
using BEPUphysics.Collidables.MobileCollidables;
using BEPUphysics.CollisionRuleManagement;
using BEPUphysics.CollisionTests;
using BEPUphysics.DataStructures;
using BEPUphysics.Entities;
using BEPUphysics.NarrowPhaseSystems.Pairs;
using Microsoft.Xna.Framework;

namespace MM25D
{
    /// <summary>
    /// Sorts the contacts of a character's body into supports under the feet, side contacts and
    /// head contacts, each normal pointing from the character towards the obstacle (so moving away
    /// from a support has a negative speed along its normal), and keeps the
    /// ladder the body is at. Only solid pairs (rule Normal or lower) give contacts; ladders are
    /// found from every pair, since Ladder against Player is NoSolver.
    /// </summary>
    public class SupportFinder
    {
        /// <summary>
        /// A contact whose normal is within about 60 degrees of down is a support, within about 60
        /// degrees of up a head contact; a support within about 45 degrees has traction.
        /// </summary>
        const float VERTICALCOSINE = 0.5f, TRACTIONCOSINE = 0.7f;
        /// <summary>
        /// How far the feet may be from a ladder's top and still stand on it.
        /// </summary>
        const float LADDERTOPTOLERANCE = 2f;

        private readonly CharacterController _character;
        public List<SupportContact> supports = new List<SupportContact>();
        public List<OtherContact> sideContacts = new List<OtherContact>();
        public List<OtherContact> headContacts = new List<OtherContact>();
        private List<OtherContact> _sideContactsLowerHalf = new List<OtherContact>();
        private SupportData? _supportData, _tractionData;
        private BoundingBox _lastLadder;
        private bool _onLadder, _onTopLadder;
        private Vector3 _previousAditionalSpeed;

        public SupportFinder(CharacterController character)
        {
            _character = character;
        }

        public bool HasSupport { get { return supports.Count > 0; } }
        public bool HasTraction { get { return _tractionData.HasValue; } }
        public SupportData? SupportData { get { return _supportData; } }
        public SupportData? TractionData { get { return _tractionData; } }
        public ReadOnlyList<SupportContact> Supports { get { return new ReadOnlyList<SupportContact>(supports); } }
        public ReadOnlyList<OtherContact> SideContacts { get { return new ReadOnlyList<OtherContact>(sideContacts); } }
        public ReadOnlyList<OtherContact> HeadContacts { get { return new ReadOnlyList<OtherContact>(headContacts); } }
        public List<OtherContact> SideContactsLowerHalf { get { return _sideContactsLowerHalf; } }

        /// <summary>
        /// Touching a ladder below its top.
        /// </summary>
        public bool OnLadder { get { return _onLadder; } }
        public float LadderCollitionXCoord { get { return (_lastLadder.Min.X + _lastLadder.Max.X) / 2; } }
        public float LadderCollitionZCoord { get { return (_lastLadder.Min.Z + _lastLadder.Max.Z) / 2; } }
        public float LadderBottomYCoord { get { return _lastLadder.Min.Y; } }

        /// <summary>
        /// The feet are at the top of a ladder.
        /// </summary>
        public bool OnTopLadder()
        {
            return _onTopLadder;
        }

        /// <summary>
        /// The upper half of the body is above the top of the last ladder.
        /// </summary>
        public bool HalfBodyUpLadder()
        {
            return _character.Body.Position.Y > _lastLadder.Max.Y;
        }

        public BoundingBox LastLadder()
        {
            return _lastLadder;
        }

        /// <summary>
        /// Forgets the speed a support such as a conveyor belt handed on to the character.
        /// </summary>
        public void SetPreviousAditionalspeed(Vector3 speed)
        {
            _previousAditionalSpeed = speed;
        }

        public void ClearSupportData()
        {
            supports.Clear();
            _supportData = null;
            _tractionData = null;
        }

        /// <summary>
        /// The support to move on: the traction support if there is one, else any support.
        /// </summary>
        public void GetTractionInDirection(ref Vector3 movementDirection, out SupportData supportData)
        {
            supportData = _tractionData ?? _supportData ?? new SupportData();
        }

        /// <summary>
        /// Rebuilds every list from the contacts the body's pairs hold now.
        /// </summary>
        public void UpdateSupports()
        {
            ClearSupportData();
            sideContacts.Clear();
            headContacts.Clear();
            _sideContactsLowerHalf.Clear();
            _onLadder = _onTopLadder = false;
            Vector3 position = _character.Body.Position;
            float bottom = position.Y - _character.Body.Height / 2;

            foreach (CollidablePairHandler pair in _character.Body.CollisionInformation.Pairs)
            {
                Collidable other = pair.CollidableA == _character.Body.CollisionInformation ? pair.CollidableB : pair.CollidableA;
                EntityCollidable otherEntity = other as EntityCollidable;
                if (other.CollisionRules.Group == CollisionDefinitions.CollisionGroups.Ladder)
                    FindLadder(other, position, bottom);
                if (pair.CollisionRule > CollisionRule.Normal && other.CollisionRules.Group != CollisionDefinitions.CollisionGroups.Bubble)
                    continue;
                foreach (ContactInformation information in pair.Contacts)
                {
                    ContactData contact = new ContactData();
                    contact.Position = information.Contact.Position;
                    contact.Normal = information.Contact.Normal;
                    contact.PenetrationDepth = information.Contact.PenetrationDepth;
                    // Calibrated to point from the character towards the obstacle.
                    if (Vector3.Dot(contact.Normal, contact.Position - position) < 0)
                        contact.Normal = -contact.Normal;
                    OtherContact otherContact = new OtherContact();
                    otherContact.Contact = contact;
                    otherContact.Collidable = other;
                    otherContact.Entity = otherEntity == null ? null : otherEntity.Entity;

                    float down = -contact.Normal.Y;
                    if (down > VERTICALCOSINE)
                        AddSupport(contact, other, otherContact.Entity);
                    else if (pair.CollisionRule > CollisionRule.Normal)
                        continue;
                    else if (-down > VERTICALCOSINE)
                        headContacts.Add(otherContact);
                    else
                    {
                        sideContacts.Add(otherContact);
                        if (contact.Position.Y < position.Y)
                            _sideContactsLowerHalf.Add(otherContact);
                    }
                }
            }
        }

        /// <summary>
        /// The deepest support gives the support data, the deepest with traction the traction data.
        /// </summary>
        private void AddSupport(ContactData contact, Collidable other, Entity entity)
        {
            SupportContact support = new SupportContact();
            support.Contact = contact;
            support.Support = other;
            support.HasTraction = -contact.Normal.Y > TRACTIONCOSINE;
            support.Entity = entity;
            supports.Add(support);
            MM25D.SupportData data = new MM25D.SupportData();
            data.Position = contact.Position;
            data.Normal = contact.Normal;
            data.HasTraction = support.HasTraction;
            data.Depth = contact.PenetrationDepth;
            data.SupportObject = other;
            data.Entity = entity;
            if (!_supportData.HasValue || data.Depth > _supportData.Value.Depth)
                _supportData = data;
            if (data.HasTraction && (!_tractionData.HasValue || data.Depth > _tractionData.Value.Depth))
                _tractionData = data;
        }

        /// <summary>
        /// A ladder counts when the body overlaps it sideways and the feet are between its
        /// bottom and just above its top. Feet at its top stand on it, on a support at its top.
        /// </summary>
        private void FindLadder(Collidable other, Vector3 position, float bottom)
        {
            BoundingBox ladder = other.BoundingBox;
            float radius = _character.Body.Radius;
            if (position.X + radius < ladder.Min.X || position.X - radius > ladder.Max.X
                || position.Z + radius < ladder.Min.Z || position.Z - radius > ladder.Max.Z
                || bottom > ladder.Max.Y + LADDERTOPTOLERANCE || position.Y + _character.Body.Height / 2 < ladder.Min.Y)
                return;
            _lastLadder = ladder;
            if (Math.Abs(bottom - ladder.Max.Y) <= LADDERTOPTOLERANCE)
            {
                _onTopLadder = true;
                ContactData top = new ContactData();
                top.Position = new Vector3(position.X, ladder.Max.Y, position.Z);
                top.Normal = Vector3.Down;
                top.PenetrationDepth = ladder.Max.Y - bottom;
                AddSupport(top, other, other is EntityCollidable ? ((EntityCollidable)other).Entity : null);
            }
            else
                _onLadder = true;
        }
    }
}
