// The prefabs, built in code as the project's assets would hold them: the player, the pooled audio
// source and effects, the abilities, the world sections, the friends' run flag and the wearable items
// (Resources/EquipableItemPrefabs/<type>/<id>), with the item catalogue whose ids the store uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using static BaseAbility.AbilityTypes;
using static ItemDescriptor.ItemType;

public static partial class GameHost
{
	static readonly Color PlayerColor = new Color(0.2f, 0.6f, 1f, 1f), OpponentColor = new Color(1f, 0.3f, 0.2f, 1f);

	// Each ability type's script and values.
	static readonly (BaseAbility.AbilityTypes type, Type script, float mana, float cooldown, string title, object[] values)[] AbilityTable =
	{
		(Defence1, typeof(LinkenAbility), 30f, 15f, "Spell shield", new object[] { "immunityDuration", 5f }),
		(Defence2, typeof(SlowImmuneAbility), 25f, 12f, "Steady feet", new object[] { "immunityDuration", 5f }),
		(Defence3, typeof(SilenceAbility), 35f, 15f, "Silence", new object[] { "silenceDuration", 3f }),
		(Offence1, typeof(StunAbility), 40f, 15f, "Stun", new object[] { "stunDuration", 1.5f }),
		(Offence2, typeof(SmokeAbility), 30f, 12f, "Smoke", new object[0]),
		(Offence3, typeof(TunderboltAttackAbility), 40f, 15f, "Thunderbolt", new object[] { "slowDuration", 3f }),
		(Speed1, typeof(BoostRunAbility), 30f, 10f, "Boost", new object[] { "runSpeed", 3f, "runDuration", 2f }),
		(Speed2, typeof(DashAbility), 25f, 8f, "Dash", new object[] { "dashSpeed", 15f, "dashDuration", 0.3f }),
		(Speed3, typeof(BlinkAbility), 35f, 12f, "Blink", new object[] { "blinkDuration", 0.3f, "blinkDistance", 8f, "blinkGroundOffset", 0.5f }),
	};

	// Effects that their user recycles; the others end by themselves, as particle effects do.
	static readonly GameVisualEffect[] HeldEffects =
	{
		GameVisualEffect.StunEffect, GameVisualEffect.SilenceEffect, GameVisualEffect.BoostRunEffect, GameVisualEffect.SpellImmunityEffect,
		GameVisualEffect.SlowImmunityEffect, GameVisualEffect.SmokeEffect, GameVisualEffect.StunAbilityEffect, GameVisualEffect.TunderboltSlowEffect,
	};

	// Map sections, content at x: c coin, m mana potion, k obstacle that kills, s obstacle that slows,
	// o obstacle that kills moving up and down, n next tutorial block (generates it and moves the tutorial on),
	// g one more block like the last, h the tutorial guide's zone (slows time until the guide's action is tapped);
	// the AI guide's zones: j a jump, a its first ability, f following 2 m behind the player.
	static readonly (string name, float length, string content)[] SectionTable =
	{
		("start", 30f, ""),
		("coins", 24f, "c4 c6 c8 c10 c12 m18"),
		("hazards", 24f, "c4 s8 o12 k16 c20"),
		("tutorial0", 30f, "n2 h4 c8 c10 c12"),
		("tutorial1", 30f, "n2 c6 c8 j10 m14 a16 c20 f24"),
		("tutorial2", 30f, "g2 c6 c10 c14 c18"),
	};

	// The item catalogue: ids as the store (stubs/Backend/seed.json) and the code (defaults, the tutorial guide's outfit) name them.
	static readonly (string id, ItemDescriptor.ItemType type, string name, string set)[] ItemTable =
	{
		("defaultHair", HatAndHair, "Messy hair", null), ("defaultScarf", Neck, "Red scarf", null),
		("hat_01", HatAndHair, "Cap", null), ("hat_02", HatAndHair, "Top hat", null),
		("glasses_01", Glasses, "Sunglasses", null), ("glasses_02", Glasses, "Goggles", null),
		("scarf_01", Scarf, "Striped scarf", null), ("scarf_02", Scarf, "Season scarf", null),
		("body_01", Body, "Hoodie", null), ("arms_01", Arms, "Sleeves", null), ("legs_01", Legs, "Jeans", null),
		("shoes_01", Shoes, "Sneakers", null), ("shoes_02", Shoes, "Boots", null),
		("ninja_hat", HatAndHair, "Ninja mask", "set_ninja"), ("ninja_body", Body, "Ninja suit", "set_ninja"), ("ninja_shoes", Shoes, "Ninja tabi", "set_ninja"),
		("14E48248-036A-4DD7-A2CE-D8278B91766D", HatAndHair, "Guide's hat", null), ("7A41F4ED-756E-4CA2-A22D-AE05A0EADF7F", Glasses, "Guide's glasses", null),
		("324F6C3D-0BFF-4419-A8A2-50520F8A42DB", Neck, "Guide's bandana", null), ("AE7E306C-6BA9-454A-9E86-91BB0403A552", Body, "Guide's jacket", null),
		("08B6C2BF-D133-4B97-95CF-D28F2070EC51", Legs, "Guide's trousers", null), ("D86220B2-BCC8-4750-A85D-40C6BFF14160", Shoes, "Guide's boots", null),
	};

	static readonly Dictionary<ItemDescriptor.ItemType, Type> ItemScripts = new Dictionary<ItemDescriptor.ItemType, Type>
	{
		{ HatAndHair, typeof(EquipableHatAndHairItem) }, { Glasses, typeof(EquipableGlassesItem) }, { Scarf, typeof(EquipableScarfItem) },
		{ Neck, typeof(EquipableNeckItem) }, { Body, typeof(EquipableBodyItem) }, { Arms, typeof(EquipableArmsItem) },
		{ LeftHand, typeof(EquipableHandItem) }, { RightHand, typeof(EquipableHandItem) }, { Legs, typeof(EquipableLegsItem) }, { Shoes, typeof(EquipableShoesItem) },
	};

	static ItemDescriptor[] Catalogue()
	{
		return ItemTable.Select(i => Set(new ItemDescriptor(), "itemName", i.name, "itemId", i.id, "itemType", i.type, "itemPrefabName", i.id,
			"icon", new Sprite { name = i.id }, "setId", i.set, "setName", i.set == null ? null : "Ninja")).ToArray();
	}

	static void RegisterPrefabs()
	{
		BaseAbility[] abilities = AbilityTable.Select(a => Ability(a, null)).ToArray();
		Engine.RegisterResource("Player", PlayerPrefab(abilities));
		GameObject audio = Prefab("AudioSource");
		Add<AudioSource>(audio);
		Add<ManagedAudioSource>(audio);
		Engine.RegisterResource("AudioSource", audio);
		foreach (GameVisualEffect effect in Enum.GetValues(typeof(GameVisualEffect)))
		{
			GameObject go = Prefab(effect.ToString());
			if (!HeldEffects.Contains(effect))
				Add<CFX_AutoDestructShuriken>(go);
			Engine.RegisterResource("Effects/" + effect, go);
		}
		foreach (var s in SectionTable)
			Engine.RegisterResource("Sections/" + s.name, Section(s.name, s.length, s.content));
		Engine.RegisterResource("FriendRunFlag", Prefab("FriendRunFlag"));
		foreach (ItemDescriptor d in Catalogue())
		{
			GameObject go = Prefab(d.ItemId);
			EquipableItem item = (EquipableItem)Fill(Add(go, ItemScripts[d.Type]));
			if (d.Type == RightHand)
				Set(item, "hand", EquipableHandItem.Hand.Right);
			Engine.RegisterResource(d.ItemPrefabPath, go);
		}
	}

	// A prefab is built inactive, so that nothing of it runs before it is registered as an asset.
	static GameObject Prefab(string name)
	{
		return Obj(name, null, false);
	}

	static GameObject[] Prefabs(string folder, params string[] names)
	{
		return names.Select(n => (GameObject)Resources.Load(folder + "/" + n)).ToArray();
	}

	static BaseAbility Ability((BaseAbility.AbilityTypes type, Type script, float mana, float cooldown, string title, object[] values) a, GameObject parent)
	{
		GameObject go = parent == null ? Prefab(a.type.ToString()) : Obj(a.type.ToString(), parent, false);
		BaseAbility ability = (BaseAbility)Fill(Add(go, a.script));
		Set(ability, "abilityType", a.type, "manaCost", a.mana, "cooldown", a.cooldown, "abilityTitle", a.title,
			"abilityDescription", a.title + ": costs " + a.mana + " energy.", "abilityIcon", new Sprite { name = a.title }, "rankReuired", 1);
		Set(ability, a.values);
		if (parent == null)
			Engine.RegisterResource("Abilities/" + a.type, go);
		return ability;
	}

	static GameObject PlayerPrefab(BaseAbility[] abilities)
	{
		GameObject go = Prefab("Player");
		go.layer = PlayersLayer;
		PhotonView view = Add<PhotonView>(go);
		Add<Rigidbody2D>(go);
		PlayerEventHandler events = Add<PlayerEventHandler>(go);
		Player player = Add<Player>(go);
		events.player = player;
		// The events come first, so that the player's state read after them carries its own packet's events.
		view.ObservedComponents.Add(events);
		view.ObservedComponents.Add(player);
		Add<PlayerAbilities>(go).abilities = abilities;
		GameObject body = Obj("character", go);
		Add<Animator>(body);
		Fill(Add<Character>(body));
		GUIBubbleSpeachController speech = Ui<GUIBubbleSpeachController>(go, "speech", false);
		Wire(speech, ("actionButton", speech.ActionCallback));
		Set(player, "groundTouchDetector", Detector(go, "feet"), "upperBodyGroundTouchDetector", Detector(go, "upper body"),
			"headEffectPlaceholder", Obj("head", go), "speechController", speech,
			"normalSpeed", 6f, "slowSpeed", 3f, "jumpForce", 9f, "jumpForceCurve", Curve(1f, 0.5f), "maxJumpTime", 0.25f,
			"maxMana", 100f, "interpolation", 0.1f, "extrapolationError", 1f, "myPlayerColor", PlayerColor, "otherPlayerColor", OpponentColor,
			"losingSoundVolume", Curve(0.2f, 1f), "losingSoundPich", Curve(1f, 1.5f), "preloadItems", new string[0]);
		return go;
	}

	static GroundTouchDetector Detector(GameObject player, string name)
	{
		GameObject go = Obj(name, player);
		Add<CircleCollider2D>(go).isTrigger = true;
		return Add<GroundTouchDetector>(go);
	}

	// A section: one block whose floor is a Ground-layer collider, and its content as direct children
	// (AutoRecycle shows those again each time the section is generated).
	static GameObject Section(string name, float length, string content)
	{
		GameObject go = Prefab(name);
		Add<WorldSectionContainer>(go);
		Set(Add<AutoRecycle>(go), "recycleThreshold", 60f, "coolingTreshold", 20f);
		GameObject block = Obj("block", go);
		Ground top = Add<Ground>(Obj("top", block)), bottom = Add<Ground>(Obj("bottom", block));
		top.gameObject.layer = bottom.gameObject.layer = GroundLayer;
		Add<EdgeCollider2D>(top.gameObject);
		Add<EdgeCollider2D>(bottom.gameObject);
		Set(Add<WorldBlock>(block), "leftTop", new Vector2(0f, 8f), "rightBottom", new Vector2(length, 0f), "top", top, "bottom", bottom);
		foreach (string part in content.Split(' ', StringSplitOptions.RemoveEmptyEntries))
			Content(go, part[0], float.Parse(part.Substring(1), CultureInfo.InvariantCulture));
		return go;
	}

	static void Content(GameObject section, char kind, float x)
	{
		GameObject go = Obj(kind + "@" + x, section);
		go.transform.localPosition = new Vector3(x, 1f, 0f);
		Add<BoxCollider2D>(go).isTrigger = true;
		if (kind == 'j' || kind == 'a' || kind == 'f')
		{
			go.tag = kind == 'j' ? "AIJumpControl" : kind == 'a' ? "AIAbilityControl" : "AIFollowControl";
			if (kind == 'j')
				Set(Add<AIJumpControl>(go), "jumpTime", 0.2f);
			else if (kind == 'a')
				Set(Add<AIAbilityControl>(go), "use1Ability", true);
			else
				Set(Add<AIFollowControl>(go), "followDistance", 2f, "followDistanceType", AIPlayerController.FollowDistanceType.Follow);
			return;
		}
		if (kind == 'k' || kind == 's' || kind == 'o')
		{
			go.tag = "Obstacle";
			Add<ObstacleObject>(go).obstacleType = kind == 's' ? ObstacleObject.ObstacleType.SlowObject : ObstacleObject.ObstacleType.KillerObject;
			if (kind == 'o')
				Set(Add<LinearObsticleController>(go), "isMoving", true, "from", go.transform.localPosition, "to", new Vector3(x, 4f, 0f), "time", 2f,
					"curve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)), "loop", true);
			return;
		}
		go.tag = "ManagedTrigger";
		ManagedTrigger trigger = Add<ManagedTrigger>(go);
		// The listeners reach this section's copy through the event's trigger.
		switch (kind)
		{
			case 'c':
				Add<Brocoin>(go);
				Add<Collectable>(go);
				trigger.onTiggeredPrefab.AddListener(e => { e.Trigger.GetComponent<Brocoin>().UseBrocoin(e); e.Trigger.GetComponent<Collectable>().Collected(); });
				break;
			case 'm':
				Add<ManaPotion>(go).addedMana = 50f;
				trigger.onTiggeredPrefab.AddListener(e => e.Trigger.GetComponent<ManaPotion>().UsePotion(e));
				break;
			case 'n':
			case 'g':
				trigger.onTiggeredPrefab.AddListener(e =>
				{
					MapGenerator.Instance.GenerateBlock();
					if (kind == 'n')
						MapGenerator.Instance.NextTutorialStep();
				});
				break;
			case 'h':
				trigger.onTiggered.AddListener(e => GuiGameController.Instance.tutorialGuideContainer.GetComponent<GUITutorialGuideController>().SlowTimeForGuidance());
				break;
		}
	}
}
