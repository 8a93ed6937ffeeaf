/// <summary>
/// Encodes and decodes five BattleData classes in the protobuf wire format, using a dedicated
/// static Write and Read overload for each class instead of reflection. The protobuf-net base model
/// asks GetKeyImpl for a type's position in knownTypes, then hands that key to Serialize or
/// Deserialize, which switch to the matching overload. Write emits each member under a fixed field
/// number and skips zero, false and null values. Nested objects and list items are written as
/// length-prefixed sub-items. Read loops over field headers, creates its target on the first field
/// and recurses through the same overloads for nested messages, so field numbers and wire types
/// must stay identical on both sides for data to round-trip.
/// </summary>
public sealed class BattleDataSerializer : global::ProtoBuf.Meta.TypeModel
    {
        /// <summary>
        /// Holds no instance state; all per-type logic is static, and dispatch depends only on the
        /// shared knownTypes table.
        /// </summary>
        public BattleDataSerializer()
        {
        }

        /// <summary>
        /// A type's index in this array is the key that Serialize and Deserialize switch on:
        /// BattleEventData is 0 and MyVector3 is 4. Reordering entries means reordering both
        /// switches to match. A type added here without new cases makes Serialize write nothing and
        /// Deserialize return null for it.
        /// </summary>
        static readonly global::System.Type[] knownTypes = new global::System.Type[]{
            typeof(global::BattleData.BattleEventData),
            typeof(global::BattleData.TroopData),
        typeof(global::BattleData.BuildingData),
        typeof(global::BattleData.SpellData),
        typeof(global::BattleData.MyVector3),
        };

        /// <summary>
        /// The exact-type check rejects subclasses, because only the members listed below would be
        /// written and any extra state would be lost. battleTime is a float sent as Fixed32 only
        /// when it compares unequal to zero, so -0.0 is skipped (it equals 0) while NaN is written
        /// (NaN != 0 is true).
        /// </summary>
        static  void Write(global::BattleData.BattleEventData obj, global::ProtoBuf.ProtoWriter writer)
		{if(obj.GetType() != typeof(global::BattleData.BattleEventData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::BattleData.BattleEventData), obj.GetType());float val = obj.battleTime;if (val != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
                            // A null version is left out entirely, so the reader keeps whatever
                            // version its target already holds (the type's default for a fresh
                            // object).
                            global::ProtoBuf.ProtoWriter.WriteSingle(val, writer);}string val1 = obj.version;if (val1 != null)
            {
                global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.String, writer);
                global::ProtoBuf.ProtoWriter.WriteString(val1, writer);
            }
        // Each list element gets its own field-3 header, so the list is an unpacked repeated
        // field. A null list and an empty list both produce no bytes, so a reader cannot tell them
        // apart.
        System.Collections.Generic.List<global::BattleData.TroopData> val2 = obj.troopEvents;if (val2 != null)
                foreach (var subItem in val2)
                {
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.String, writer);
                    // StartSubItem and EndSubItem bracket the nested message so the writer can
                    // supply its length prefix. The token from StartSubItem must go back to the
                    // matching EndSubItem, and nested pairs must close in reverse order of
                    // opening.
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(subItem, writer);
                    // Overload resolution on the static type TroopData selects the TroopData
                    // writer, so the nested message carries that class's own field numbers 1 to
                    // 17.
                    Write(subItem, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }System.Collections.Generic.List<global::BattleData.BuildingData> val3 = obj.buildingEvents;if (val3 != null)
                foreach (var subItem in val3)
                {
                    // Buildings use field 4 with the same framing as troops. Only the field number
                    // tells the reader which list an item belongs to.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }System.Collections.Generic.List<global::BattleData.SpellData> val4 = obj.spellEvents;if (val4 != null)
                foreach (var subItem in val4)
                {
                    // Spells use field 5. Troop, building and spell items may sit side by side in
                    // one stream, and the reader sorts them by field number alone.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }
        }
        /// <summary>
        /// obj is either an existing instance to merge into or null. Fields present in the stream
        /// overwrite or extend it, and absent fields keep their current values. The loop stops when
        /// ReadFieldHeader returns 0, which happens at the end of the input or of the enclosing
        /// sub-item.
        /// </summary>
        static  global::BattleData.BattleEventData Read(global::BattleData.BattleEventData obj, global::ProtoBuf.ProtoReader reader)
		{int field;
            while((field = reader.ReadFieldHeader()) > 0)switch(field)
                    {
                        // The target is created on the first field seen, whatever its number, and
                        // then passed to the reader's NoteObject. The same lazy pattern opens
                        // every case, so later cases find obj already set.
                        case 1: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.battleTime = readValue;
                                break;
                            }
                        case 2: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                var readValue = reader.ReadString();
                                // ReadString's result is stored only when non-null, so an existing
                                // version is never replaced by null.
                                if (readValue != null) obj.version = readValue;
                                break;
                            }
                        // Repeated field 3 reuses any list the target already has and appends to
                        // it. Merging into an object that already holds two troops and reading
                        // three more leaves five.
                        case 3: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                var value = obj.troopEvents;
                                // oldVal remembers whether a list already existed. A new list is
                                // attached to the object only after reading, and only when there
                                // was none.
                                var oldVal = value;
                                if (value is null)
                                {
                                    value = new System.Collections.Generic.List<global::BattleData.TroopData>();
                                }
                                // hasValue is the current field number (3 here).
                                // TryReadFieldHeader uses it to keep consuming items only while
                                // the next header repeats that number.
                                var hasValue = reader.FieldNumber;
                                // The loop reads consecutive occurrences in one pass. If other
                                // fields come between them, for example the order 3,3,4,3, the
                                // first two troops are read here, case 4 runs, then case 3 runs
                                // again and appends the third troop to the same list.
                                do
                                {
                                    var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    // Passing default, which is null for this class, makes each
                                    // element a fresh TroopData rather than a merge into an
                                    // earlier item.
                                    var item = Read(default(global::BattleData.TroopData), reader);
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    value.Add(item);
                                } while (reader.TryReadFieldHeader(hasValue));
                                // Attaching the list only when it was created here means an
                                // existing list object keeps its identity for anyone else holding
                                // a reference to it.
                                if (oldVal is null){obj.troopEvents = value;}
                                break;
                            }
                        // Building events follow the same append-and-reuse rules as troops, under
                        // field 4.
                        case 4: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                var value = obj.buildingEvents;
                                var oldVal = value;
                                if (value is null)
                                {
                                    value = new System.Collections.Generic.List<global::BattleData.BuildingData>();
                                }
                                var hasValue = reader.FieldNumber;
                                do
                                {
                                    var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    var item = Read(default(global::BattleData.BuildingData), reader);
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    value.Add(item);
                                } while (reader.TryReadFieldHeader(hasValue));
                                if (oldVal is null){obj.buildingEvents = value;}
                                break;
                            }
                        // Spell events follow the same rules under field 5. Each item is read into
                        // a fresh SpellData.
                        case 5: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                var value = obj.spellEvents;
                                var oldVal = value;
                                if (value is null)
                                {
                                    value = new System.Collections.Generic.List<global::BattleData.SpellData>();
                                }
                                var hasValue = reader.FieldNumber;
                                do
                                {
                                    var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    var item = Read(default(global::BattleData.SpellData), reader);
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    value.Add(item);
                                } while (reader.TryReadFieldHeader(hasValue));
                                if (oldVal is null){obj.spellEvents = value;}
                                break;
                            }
                        // Unrecognised field numbers are skipped instead of failing, so input
                        // carrying extra fields still loads the known ones.
                        default: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                                reader.SkipField();
                                break;
                            }
                    }
                // A message with no fields at all, such as a record whose members were all zero or
                // null when written, still yields a new instance rather than null.
                if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BattleEventData(), reader);
                return obj;
        }
        /// <summary>
        /// The seventeen members are written in field-number order. Int members go out as varints
        /// through WriteInt32, where a negative value such as -1 takes ten bytes on the wire and
        /// zero is omitted entirely.
        /// </summary>
        static  void Write(global::BattleData.TroopData obj, global::ProtoBuf.ProtoWriter writer)
		{if(obj.GetType() != typeof(global::BattleData.TroopData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::BattleData.TroopData), obj.GetType());int val = obj.unitIndex;if (val != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                            // targetUnitIndex is skipped when 0, so the reader cannot tell an
                            // explicit 0 from an absent value. The same holds for every int and
                            // float member here.
                            global::ProtoBuf.ProtoWriter.WriteInt32(val, writer);}int val1 = obj.targetUnitIndex;if (val1 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val1, writer);}int val2 = obj.soldierType;if (val2 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val2, writer);}int val3 = obj.soliderLevel;if (val3 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
                            // startTime and the later float members use Fixed32, so each one
                            // present costs four bytes plus its header, whatever its magnitude.
                            global::ProtoBuf.ProtoWriter.WriteInt32(val3, writer);}float val4 = obj.startTime;if (val4 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val4, writer);}float val5 = obj.endTime;if (val5 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val5, writer);}int val6 = obj.action;if (val6 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val6, writer);}int val7 = obj.spriteDirection;if (val7 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(8, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val7, writer);}float val8 = obj.hitDamage;if (val8 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(9, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val8, writer);}int val9 = obj.getHitType;if (val9 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(10, global::ProtoBuf.WireType.Variant, writer);
                            // Booleans are written only when true, so false costs nothing and
                            // reads back as the target's existing value.
                            global::ProtoBuf.ProtoWriter.WriteInt32(val9, writer);}bool val10 = obj.isAttackMode;if (val10)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(11, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteBoolean(val10, writer);}global::BattleData.MyVector3 val11 = obj.targetPos;if (val11 != null)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(12, global::ProtoBuf.WireType.String, writer);
                            // Each non-null vector is framed as its own sub-item under fields 12,
                            // 13 and 14. A null vector writes nothing, so a reader merging into an
                            // existing object keeps its old vector.
                            var token = global::ProtoBuf.ProtoWriter.StartSubItem(val11, writer);
                            Write(val11, writer);
                            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);}global::BattleData.MyVector3 val12 = obj.startLocation;if (val12 != null)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(13, global::ProtoBuf.WireType.String, writer);
                            var token = global::ProtoBuf.ProtoWriter.StartSubItem(val12, writer);
                            Write(val12, writer);
                            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);}global::BattleData.MyVector3 val13 = obj.snapOffset;if (val13 != null)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(14, global::ProtoBuf.WireType.String, writer);
                            var token = global::ProtoBuf.ProtoWriter.StartSubItem(val13, writer);
                            Write(val13, writer);
                            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);}System.Collections.Generic.List<global::BattleData.MyVector3> val14 = obj.movePath;if (val14 != null)
                foreach (var subItem in val14)
                {
                    // movePath and wallPath share an element type but use different field numbers,
                    // 15 and 16, which is all that keeps their points apart on the wire. Point
                    // order within each list is preserved.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(15, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }System.Collections.Generic.List<global::BattleData.MyVector3> val15 = obj.wallPath;if (val15 != null)
                foreach (var subItem in val15)
                {
                    // A wallPath point whose three coordinates are all zero still writes a header
                    // and a zero-length body, so it survives the round trip as a list entry.
                    global::ProtoBuf.ProtoWriter.WriteFieldHeader(16, global::ProtoBuf.WireType.String, writer);
                    var token = global::ProtoBuf.ProtoWriter.StartSubItem(subItem, writer);
                    Write(subItem, writer);
                    global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);
                }bool val16 = obj.isFinishProcess;if (val16)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(17, global::ProtoBuf.WireType.Variant, writer);
                            // isFinishProcess is the last field. Its true value is written as a
                            // varint under field 17.
                            global::ProtoBuf.ProtoWriter.WriteBoolean(val16, writer);}
        }
        /// <summary>
        /// Merges the stream into obj, or into a lazily created TroopData when obj is null. Scalar
        /// fields are simply assigned, and later occurrences of the same field number overwrite
        /// earlier ones.
        /// </summary>
        static  global::BattleData.TroopData Read(global::BattleData.TroopData obj, global::ProtoBuf.ProtoReader reader)
		{int field;
            while((field = reader.ReadFieldHeader()) > 0)switch(field)
                    {
                        case 1: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                // ReadInt32 reads back the varints written by WriteInt32, so
                                // negative indices round-trip.
                                var readValue = reader.ReadInt32();
                                obj.unitIndex = readValue;
                                break;
                            }
                        case 2: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.targetUnitIndex = readValue;
                                break;
                            }
                        case 3: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.soldierType = readValue;
                                break;
                            }
                        case 4: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.soliderLevel = readValue;
                                break;
                            }
                        case 5: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.startTime = readValue;
                                break;
                            }
                        case 6: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.endTime = readValue;
                                break;
                            }
                        case 7: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.action = readValue;
                                break;
                            }
                        case 8: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.spriteDirection = readValue;
                                break;
                            }
                        case 9: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.hitDamage = readValue;
                                break;
                            }
                        case 10: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.getHitType = readValue;
                                break;
                            }
                        case 11: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                // ReadBoolean reads the field as a varint, so a present field-11
                                // value sets the flag from that varint.
                                var readValue = reader.ReadBoolean();
                                obj.isAttackMode = readValue;
                                break;
                            }
                        // Unlike list items, the single nested vectors are merged into the
                        // instance already on the object. If targetPos is (1,2,3) and the incoming
                        // sub-item holds only field 1 = 5, the result is (5,2,3). A coordinate the
                        // writer skipped because it was zero does not reset the old value.
                        case 12: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var value = obj.targetPos;
                                // The sub-item token limits the nested Read to this vector's
                                // bytes. EndSubItem then returns the reader to the outer TroopData
                                // fields.
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                var readValue = Read(value, reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                // The MyVector3 reader ends by creating an instance when none
                                // exists, so this assigns whenever field 12 appears, including for
                                // an empty sub-item.
                                if (readValue != null) obj.targetPos = readValue;
                                break;
                            }
                        // startLocation merges the same way as targetPos, keeping the existing
                        // instance when there is one.
                        case 13: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var value = obj.startLocation;
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                var readValue = Read(value, reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                if (readValue != null) obj.startLocation = readValue;
                                break;
                            }
                        // snapOffset also merges into its existing vector, so stale coordinates
                        // can remain after reading a partially filled offset.
                        case 14: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var value = obj.snapOffset;
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                var readValue = Read(value, reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                if (readValue != null) obj.snapOffset = readValue;
                                break;
                            }
                        // Path points are appended to any existing movePath. Reading the same
                        // stream twice into one object therefore doubles the point list.
                        case 15: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var value = obj.movePath;
                                var oldVal = value;
                                if (value is null)
                                {
                                    value = new System.Collections.Generic.List<global::BattleData.MyVector3>();
                                }
                                var hasValue = reader.FieldNumber;
                                do
                                {
                                    var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    // Each path point starts from null, so points never share or
                                    // merge state with neighbours.
                                    var item = Read(default(global::BattleData.MyVector3), reader);
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    value.Add(item);
                                } while (reader.TryReadFieldHeader(hasValue));
                                if (oldVal is null){obj.movePath = value;}
                                break;
                            }
                        // wallPath is gathered independently of movePath. Interleaved field-15 and
                        // field-16 headers each go to their own list while keeping stream order
                        // within it.
                        case 16: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var value = obj.wallPath;
                                var oldVal = value;
                                if (value is null)
                                {
                                    value = new System.Collections.Generic.List<global::BattleData.MyVector3>();
                                }
                                var hasValue = reader.FieldNumber;
                                do
                                {
                                    var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                    var item = Read(default(global::BattleData.MyVector3), reader);
                                    global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                    value.Add(item);
                                } while (reader.TryReadFieldHeader(hasValue));
                                if (oldVal is null){obj.wallPath = value;}
                                break;
                            }
                        case 17: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                var readValue = reader.ReadBoolean();
                                obj.isFinishProcess = readValue;
                                break;
                            }
                        // Unknown fields inside a troop are skipped. Only this troop's data is
                        // consumed, because the enclosing sub-item bounds the reader.
                        default: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                                reader.SkipField();
                                break;
                            }
                    }
                // An empty troop sub-item still produces a TroopData, so list entries are never
                // null.
                if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.TroopData(), reader);
                return obj;
        }
        /// <summary>
        /// Writes the seven BuildingData members under fields 1 to 7. The ints are varints and
        /// hitDamage and startTime are Fixed32 floats, each omitted when zero. targetPos is last,
        /// written as a nested sub-item when non-null.
        /// </summary>
        static  void Write(global::BattleData.BuildingData obj, global::ProtoBuf.ProtoWriter writer)
		{if(obj.GetType() != typeof(global::BattleData.BuildingData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::BattleData.BuildingData), obj.GetType());int val = obj.objectIndex;if (val != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val, writer);}int val1 = obj.unitIndex;if (val1 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val1, writer);}int val2 = obj.actionType;if (val2 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val2, writer);}int val3 = obj.getHitType;if (val3 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val3, writer);}float val4 = obj.hitDamage;if (val4 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(5, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val4, writer);}float val5 = obj.startTime;if (val5 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(6, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val5, writer);}global::BattleData.MyVector3 val6 = obj.targetPos;if (val6 != null)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(7, global::ProtoBuf.WireType.String, writer);
                            var token = global::ProtoBuf.ProtoWriter.StartSubItem(val6, writer);
                            Write(val6, writer);
                            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);}
        }
        /// <summary>
        /// Reads BuildingData fields in any order. A repeated field number overwrites the earlier
        /// value, and unknown numbers are skipped.
        /// </summary>
        static  global::BattleData.BuildingData Read(global::BattleData.BuildingData obj, global::ProtoBuf.ProtoReader reader)
		{int field;
            while((field = reader.ReadFieldHeader()) > 0)switch(field)
                    {
                        case 1: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.objectIndex = readValue;
                                break;
                            }
                        case 2: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.unitIndex = readValue;
                                break;
                            }
                        case 3: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.actionType = readValue;
                                break;
                            }
                        case 4: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.getHitType = readValue;
                                break;
                            }
                        case 5: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.hitDamage = readValue;
                                break;
                            }
                        case 6: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.startTime = readValue;
                                break;
                            }
                        // targetPos merges into the building's existing vector, with the same
                        // partial-update behaviour as the troop vectors.
                        case 7: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                var value = obj.targetPos;
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                var readValue = Read(value, reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                if (readValue != null) obj.targetPos = readValue;
                                break;
                            }
                        default: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                                reader.SkipField();
                                break;
                            }
                    }
                // An empty building sub-item yields a fresh BuildingData, so buildingEvents never
                // receives a null element.
                if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.BuildingData(), reader);
                return obj;
        }
        /// <summary>
        /// duration is an int varint, while startTime is a Fixed32 float. A reader must use the
        /// same types for fields 2 and 3 or the values will be misread.
        /// </summary>
        static  void Write(global::BattleData.SpellData obj, global::ProtoBuf.ProtoWriter writer)
		{if(obj.GetType() != typeof(global::BattleData.SpellData)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::BattleData.SpellData), obj.GetType());int val = obj.spellIndex;if (val != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val, writer);}float val1 = obj.startTime;if (val1 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val1, writer);}int val2 = obj.duration;if (val2 != 0)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Variant, writer);
                            global::ProtoBuf.ProtoWriter.WriteInt32(val2, writer);}global::BattleData.MyVector3 val3 = obj.addPos;if (val3 != null)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(4, global::ProtoBuf.WireType.String, writer);
                            var token = global::ProtoBuf.ProtoWriter.StartSubItem(val3, writer);
                            Write(val3, writer);
                            global::ProtoBuf.ProtoWriter.EndSubItem(token, writer);}
        }
        /// <summary>
        /// Reads SpellData by merging into obj or into a lazily created instance. Only fields 1 to
        /// 4 are understood, and any other number is skipped.
        /// </summary>
        static  global::BattleData.SpellData Read(global::BattleData.SpellData obj, global::ProtoBuf.ProtoReader reader)
		{int field;
            while((field = reader.ReadFieldHeader()) > 0)switch(field)
                    {
                        case 1: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.spellIndex = readValue;
                                break;
                            }
                        case 2: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                                var readValue = reader.ReadSingle();
                                obj.startTime = readValue;
                                break;
                            }
                        case 3: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                                var readValue = reader.ReadInt32();
                                obj.duration = readValue;
                                break;
                            }
                        // addPos is merged into any existing vector rather than replaced, so
                        // absent coordinates keep their prior values.
                        case 4: {if (obj is null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                                var value = obj.addPos;
                                var token = global::ProtoBuf.ProtoReader.StartSubItem(reader);
                                var readValue = Read(value, reader);
                                global::ProtoBuf.ProtoReader.EndSubItem(token, reader);
                                if (readValue != null) obj.addPos = readValue;
                                break;
                            }
                        default: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                                reader.SkipField();
                                break;
                            }
                    }
                // An empty spell sub-item still returns a new SpellData for the list.
                if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.SpellData(), reader);
                return obj;
        }
        /// <summary>
        /// Each coordinate is Fixed32 and omitted when zero. The origin (0,0,0) therefore has an
        /// empty body, and (0,4,0) writes only field 2.
        /// </summary>
        static  void Write(global::BattleData.MyVector3 obj, global::ProtoBuf.ProtoWriter writer)
		{if(obj.GetType() != typeof(global::BattleData.MyVector3)) global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(global::BattleData.MyVector3), obj.GetType());float val = obj.x;if (val != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(1, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val, writer);}float val1 = obj.y;if (val1 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(2, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val1, writer);}float val2 = obj.z;if (val2 != 0F)
                        {global::ProtoBuf.ProtoWriter.WriteFieldHeader(3, global::ProtoBuf.WireType.Fixed32, writer);
                            global::ProtoBuf.ProtoWriter.WriteSingle(val2, writer);}
        }
        /// <summary>
        /// Reads x, y and z by field number. Every vector member in the other readers passes
        /// through here, either with an existing vector to merge into or with null for a new one.
        /// </summary>
        static  global::BattleData.MyVector3 Read(global::BattleData.MyVector3 obj, global::ProtoBuf.ProtoReader reader)
		{int field;
            while((field = reader.ReadFieldHeader()) > 0)switch(field)
                    {
                        case 1: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.MyVector3(), reader);
                                var readValue = reader.ReadSingle();
                                obj.x = readValue;
                                break;
                            }
                        case 2: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.MyVector3(), reader);
                                var readValue = reader.ReadSingle();
                                obj.y = readValue;
                                break;
                            }
                        case 3: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.MyVector3(), reader);
                                var readValue = reader.ReadSingle();
                                obj.z = readValue;
                                break;
                            }
                        default: {if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.MyVector3(), reader);
                                reader.SkipField();
                                break;
                            }
                    }
                // This fallback is what turns an empty body, such as the origin written with no
                // fields, into a zero vector instead of null.
                if(obj == null) global::ProtoBuf.ProtoReader.NoteObject(obj = new global::BattleData.MyVector3(), reader);
                return obj;
        }
        
        /// <summary>
        /// Maps a type to its knownTypes index, for example typeof(SpellData) to 3. Any type not in
        /// the array, including a subclass of a listed one, gives -1.
        /// </summary>
        protected override int GetKeyImpl(global::System.Type type)
		 => global::System.Array.IndexOf(knownTypes, type);
        /// <summary>
        /// Dispatches on the key from GetKeyImpl. The cast throws InvalidCastException if value is
        /// not the class tied to that key, and an unknown key writes nothing.
        /// </summary>
        protected override void Serialize(int key, object value, global::ProtoBuf.ProtoWriter dest)
		{switch(key)
            {
                
                // Key 0 is the top-level battle record. Its writer recursively emits every nested
                // troop, building, spell and vector.
                case 0: Write((global::BattleData.BattleEventData)value, dest);
                    break;
                case 1: Write((global::BattleData.TroopData)value, dest);
                    break;
                case 2: Write((global::BattleData.BuildingData)value, dest);
                    break;
                case 3: Write((global::BattleData.SpellData)value, dest);
                    break;
                case 4: Write((global::BattleData.MyVector3)value, dest);
                    break;
                default: break;
            }
		}
        /// <summary>
        /// value is the instance to merge into, or null. Casting null to any of these classes
        /// succeeds, so each Read then creates its own object.
        /// </summary>
        protected override object Deserialize(int key, object value, global::ProtoBuf.ProtoReader source)
		{switch(key)
            {
                
                // A BattleEventData passed in keeps its existing lists, and incoming events are
                // appended to them.
                case 0: return Read((global::BattleData.BattleEventData)value, source);
                case 1: return Read((global::BattleData.TroopData)value, source);
                case 2: return Read((global::BattleData.BuildingData)value, source);
                case 3: return Read((global::BattleData.SpellData)value, source);
                case 4: return Read((global::BattleData.MyVector3)value, source);
                // An unknown key returns null rather than an object, so callers see no result
                // instead of an exception.
                default: return null;
            }
		}
    }
