/*
 * Runs the player's hero during turn-based combat. Taps on the ground or on elements move a state
 * machine between Ready, Move, Aim, Attack and Grenade. Each action is paid for with action
 * points: StartTurn refills them, and attacks, grenade throws, item use and each onTurnEnded event
 * from the hero spend them. Init must run first, since it subscribes to hero, ammo and time-engine
 * events and caches the map, HUD, covers and aim dialog; Release removes those hero and
 * time-engine subscriptions. Attacks go through the aim dialog, whose part selection starts
 * hero.Attack with this object as the observer, and OnTargetHit and OnAttackCompleted then report
 * the result and return to Ready.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerBattleStage: PlayerControllerStage, AttackObserver
{
    /// <summary>
    /// None makes OnElementTap ignore input and is set before the first turn and after FinishTurn.
    /// Attack lasts from an attack or throw until OnAttackCompleted. Move lasts until the hero's
    /// path completes.
    /// </summary>
    public enum State
    {
        None,
        Ready,
        Move,
        Aim,
        Attack,
        Grenade
    }

    public DynamicCamera dynamicCamera;
    public FogOfWar fogOfWar;
    public RallyPoint rallyPointPrefab;
    public GrenadeAimSystem grenadeAimSystem;
    public CoverMarkSystem coverMarkSystem;

    public State state;
    public InteractiveElement selectedElement;

    private Grenade grenade;
    private Hero hero;
    private HUD hud;
    private Map map;
    private AimDialog aimDialog;
    /// <summary>
    /// Set only between StartTurn and FinishTurn, so LateUpdate uses it as the "our turn is active"
    /// flag.
    /// </summary>
    private TimeEngine.Turn turn;
    private int actionPoints;
    private RallyPoint rallyPoint;
    /// <summary>
    /// Remembers that the hero's weapon was swapped for a grenade, so OnAttackCompleted knows to
    /// restore the default weapon after a throw.
    /// </summary>
    private bool useGrenade;
    private ObstacleCover[] coverArray;
    /// <summary>
    /// Refreshed in Init and at every StartTurn; CheckCover reads it to decide whether the hero is
    /// covered.
    /// </summary>
    private List<Wastelander> targets;
    private InteractiveElementController interactiveElementController;
    /// <summary>
    /// Kept for the whole battle so that repeated attacks from the same spot at the same target
    /// build up a hit bonus.
    /// </summary>
    private PostAimSystem postAimSystem = new PostAimSystem();

    public override void Init(PlayerController playerController)
    {
        base.Init(playerController);

        // The null guards make repeated Init calls reuse cached objects. The event handlers below
        // are added on every call, so each Init needs a matching Release to avoid handlers running
        // twice.
        if (hero == null)
        {
            hero = playerController.hero;
        }

        hero.ammoController.onAmmoUpdated += OnAmmoUpdated;

        hero.movement.SetUseNavMeshAgent(false);
        hero.onPathCompleted += OnHeroPathCompleted;
        hero.onTurnEnded += OnHeroTurnEnded;

        timeEngine.onTurnStarted += OnTurnStarted;

        if (map == null)
        {
            map = Map.Find();
        }

        if (hud == null)
        {
            hud = UIController.Find<HUD>();
        }

        if (coverArray == null)
        {
            coverArray = map.covers;
        }

        if (rallyPoint == null)
        {
            // The rally point is created once and stays hidden until a move path is assigned to
            // it.
            rallyPoint = rallyPointPrefab.Instantiate();
            rallyPoint.disable = true;
        }

        if (aimDialog == null)
        {
            aimDialog = hud.aimDialog;
            // This subscription sits inside the null guard, so it is made only once, unlike the
            // hero events above.
            aimDialog.onPartSelected += OnAimPartSelected;
        }

        if(interactiveElementController == null)
        {
            interactiveElementController = InteractiveElementController.Find();
        }

        // Frames the fight between the battle initiator and the hero, e.g. initiator at (0,0,10)
        // and hero at (0,0,0) gives a camera target of (0,0,5).
        dynamicCamera.MoveTo((timeEngine.battleInitiator.location + hero.position) / 2, true);
        dynamicCamera.disableControl = true;

        hud.messageView.Show("Fight!", true);
        hud.SetActionButtonView(HUD.ActionType.FinishTurn);
        hud.menuButton.disable = false;
        hud.actionButton.disable = true;
        hud.Show();
        // With state None, element taps are ignored until the time engine calls StartTurn.
        state = State.None;

        playerController.soundController.PlaySound(PlayerSoundController.Sound.StartBattle);
        targets = interactiveElementController.GetElements<Wastelander>();
        hero.SetCover(CheckCover());
    }

    /// <summary>
    /// Runs when the player picks a body part in the aim dialog. Here the attack's points are
    /// spent, and the part adjusts the combined hit chance.
    /// </summary>
    private void OnAimPartSelected(AimDialog dialog, int targetPart)
    {
        var target = dialog.target;
        var weapon = hero.weapon;
        var weaponSkill = player.skills.GetWeaponSkill(weapon);
        var hitChance = GetHitChance(weapon, hero.position, target, weaponSkill);
        // Only melee weapons add the player's strength as extra damage.
        var bonusDamage = weapon.melee ? player.strength : 0;

        dialog.Hide();
        actionPoints -= hero.weapon.requiredPoints;
        hud.actionPointsBar.DisableElements(actionPoints, player.actionPoints);
        hero.Attack(target, this, target.GetHitChance(targetPart, hitChance), player.critChance, bonusDamage, targetPart);
        state = State.Attack;
        player.ImproveSkill(weapon);
        // Called after the hit chance was already read, so the bonus that applies now is the
        // previous stage and the next identical attack gets the raised one.
        postAimSystem.Attack(hero.position, target.position);
    }

    /// <summary>
    /// Item boxes cannot be opened during combat.
    /// </summary>
    public override bool OpenItemBox(ItemBox itemBox)
    {
        return false;
    }

    public override void OnInventoryItemSelect(InventoryScreen inventoryScreen, Item item)
    {
        // Tells the info view whether the item is affordable now, plus its cost.
        inventoryScreen.ShowItemInfo(item, actionPoints >= item.usePoints, item.usePoints);
    }

    /// <summary>
    /// Selecting a grenade only enters aiming mode and previews the cost; the points are spent in
    /// ThrowGrenade. Returns false without any change when points are short.
    /// </summary>
    public override bool UseGrenade(Grenade grenade)
    {
        if (actionPoints >= grenade.usePoints)
        {
            useGrenade = true;
            this.grenade = grenade;
            hero.SetGrenade(grenade);
            grenadeAimSystem.Show(hero.position);
            hud.SetActionButtonView(HUD.ActionType.Cancel);
            // Previews the spend, e.g. 5 points and a 2-point grenade marks the range from 3 to 5.
            hud.actionPointsBar.MarkElements(actionPoints - grenade.usePoints, actionPoints);
            hud.itemBar.ShowItemInfo(grenade.icon, grenade.info, grenade.header);
            state = State.Grenade;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike grenades, other items are paid for at once; returns false and spends nothing if
    /// points are short.
    /// </summary>
    public override bool UseInventoryItem(Item item)
    {
        if (actionPoints >= item.usePoints)
        {
            actionPoints -= item.usePoints;
            hud.actionPointsBar.DisableElements(actionPoints, player.actionPoints);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Undoes the subscriptions from Init and drops the cover flag. "Victory!" is shown only when
    /// the hero survived.
    /// </summary>
    public override void Release()
    {
        base.Release();

        hero.ammoController.onAmmoUpdated -= OnAmmoUpdated;

        hero.SetCover(false);

        timeEngine.onTurnStarted -= OnTurnStarted;
        hero.onPathCompleted -= OnHeroPathCompleted;
        hero.onTurnEnded -= OnHeroTurnEnded;

        if (hero.alive)
        {
            hud.messageView.Show("Victory!", true);
        }

        playerController.cursor.Release();
        playerController.soundController.PlaySound(PlayerSoundController.Sound.EndBattle);
    }

    void OnAmmoUpdated(AmmoController controller, Ammo ammo)
    {
        hud.SetWeaponInfo(hero.weapon.ammoInfo);
    }

    /// <summary>
    /// Each time the hero raises onTurnEnded it costs one action point, and the bar is redrawn
    /// against the player's maximum.
    /// </summary>
    void OnHeroTurnEnded(Hero hero)
    {
        actionPoints--;
        hud.actionPointsBar.DisableElements(actionPoints, player.actionPoints);
        playerController.cursor.RemoveSprite();
    }

    /// <summary>
    /// The action button reads Cancel while a grenade is being aimed and Finish Turn otherwise, so
    /// one click either backs out of the grenade or ends the turn.
    /// </summary>
    public override void OnActionButtonClicked()
    {
        if (state == State.Grenade)
        {
            CancelGrenade();
        }
        else
        {
            if(state == State.Aim)
            {
                aimDialog.Hide();
            }
            FinishTurn();
        }
    }

    /// <summary>
    /// Requires an active turn, because turn.Finish is called on the turn stored by StartTurn
    /// before the field is cleared. The HUD and camera are locked until the next StartTurn.
    /// </summary>
    public void FinishTurn()
    {
        selectedElement = null;
        rallyPoint.Reset();
        coverMarkSystem.Clean();
        hero.movement.staticObstacle = true;
        hud.actionPointsBar.hidden = true;
        hud.actionButton.disable = true;
        hud.inventoryButton.disable = true;
        dynamicCamera.disableControl = true;
        playerController.cursor.Release();
        state = State.None;
        turn.Finish();
        turn = null;
        playerController.soundController.PlaySound(PlayerSoundController.Sound.EndTurn);
    }

    /// <summary>
    /// Called by the time engine; refills points to the player's maximum and unlocks input, camera
    /// and HUD.
    /// </summary>
    public override void StartTurn(TimeEngine.Turn turn)
    {
        this.turn = turn;
        hero.UpdateBuffs();
        state = State.Ready;
        actionPoints = player.actionPoints;
        hero.movement.staticObstacle = false;
        hud.actionPointsBar.SetActiveElements(actionPoints);
        // Passing -1 to both arguments is how this class clears the disabled and marked highlights
        // on the bar.
        hud.actionPointsBar.DisableElements(-1, -1);
        hud.actionPointsBar.MarkElements(-1, -1);
        hud.actionPointsBar.hidden = false;        
        hud.actionButton.disable = false;
        hud.inventoryButton.disable = false;
        dynamicCamera.MoveTo(hero.position, true);
        dynamicCamera.disableControl = false;
        // Refreshed so cover checks during this turn see the current set of enemies.
        targets = interactiveElementController.GetElements<Wastelander>();
        playerController.soundController.PlaySound(PlayerSoundController.Sound.StartTurn);
    }

    /// <summary>
    /// After a walk, a target selected before moving is attacked if it is now within weapon range,
    /// which opens the aim dialog. A selected non-target only gets a refusal line. Cover is
    /// re-evaluated at the new position.
    /// </summary>
    void OnHeroPathCompleted(Hero hero)
    {
        state = State.Ready;
        if (selectedElement != null)
        {
            var target = selectedElement as Target;
            if (target != null)
            {
                if (Utils.IsDistanceLow(hero.position, target.position, hero.weapon.range))
                {
                    AttackTarget(target, hero.weapon);
                }
            }
            else
            {
                hero.dialogView.Show("I can't use this in fight.", 2f, 0);
            }

            selectedElement = null;
        }
        playerController.cursor.Release();
        rallyPoint.Reset();
        hero.SetCover(CheckCover());
    }

    /// <summary>
    /// Opening any menu cancels aiming or grenade mode and clears the selection and previews.
    /// </summary>
    public override void OnInventoryOpen()
    {
        ResetState();
    }

    public override void OnCharacterMenuOpen()
    { 
        ResetState();
    }

    public override void OnGameMenuOpen()
    {
        ResetState();
    }

    /// <summary>
    /// Returns true as soon as any map cover shields the hero's position from at least one visible,
    /// aggressive enemy with a ranged weapon. Melee enemies and null entries never count, and an
    /// empty target list gives false.
    /// </summary>
    bool CheckCover()
    {
        for (int i = 0; i < coverArray.Length; i++)
        {
            var cover = coverArray[i];

            for (int j = 0; j < targets.Count; j++)
            {
                var target = targets[j];
                if (target != null && !target.weapon.melee && target.visible && target.controller.isAggressive && cover.CheckCover(hero.position, target.position))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only Aim and Grenade are backed out of; Move and Attack keep their state while the selection
    /// and previews are cleared.
    /// </summary>
    void ResetState()
    {
        if (state == State.Aim)
        {
            aimDialog.Hide();
            state = State.Ready;
        }
        else if (state == State.Grenade)
        {
            CancelGrenade();
        }

        selectedElement = null;
        rallyPoint.Reset();
        hud.actionPointsBar.MarkElements(-1, -1);
        playerController.cursor.Release();
        coverMarkSystem.Clean();
    }

    /// <summary>
    /// Touching an element while walking stops the hero and drops the pending target.
    /// </summary>
    public override void OnElementTouch(InteractiveElement element)
    {
        if (state == State.Move)
        {
            hero.movement.Interrupt();
            selectedElement = null;
        }
        coverMarkSystem.Clean();
    }

    /// <summary>
    /// In Grenade state the first tap aims and a second tap within 0.25 of the aimed point throws.
    /// A tap during Move stops the walk, a tap during Aim closes the dialog, and in Ready a tap
    /// plans a move.
    /// </summary>
    public override void OnTap(Vector3 point)
    {
        if (state == State.Grenade)
        {
            if (map.CheckPoint(point, 0.25f))
            {
                if (grenadeAimSystem.aimed && Utils.IsRangeLow(grenadeAimSystem.aimedPoint, point, 0.25f))
                {
                    ThrowGrenade(grenadeAimSystem.aimedPoint);
                }
                else
                {
                    AimGrenade(point);
                }
            }
            else
            {
                // The failure marker is placed at the hero's height rather than at the tapped
                // height.
                point.y = hero.position.y;
                playerController.cursor.ShowFail(point, true);
            }
        }
        else if (state == State.Move)
        {
            hero.movement.Interrupt();
        }
        else if (state == State.Aim)
        {
            hud.actionPointsBar.MarkElements(-1, -1);
            aimDialog.Hide();
            state = State.Ready;
        }
        else if(state == State.Ready)
        {
            selectedElement = null;

            var path = map.GetPath(hero.position, point);

            // A move needs a non-empty path that fog of war leaves fully visible; otherwise a
            // failure is shown and the cost preview is cleared.
            if (path.Count > 0 && fogOfWar.CheckPathVisibility(path))
            {
                var rallyPointPosition = path[path.Count - 1];
                rallyPoint.SetRallyPoint(rallyPointPosition, path, actionPoints);
                // The drawn path is capped at the points left, e.g. 6 points and an 8-step path
                // draws 6 steps. The mark below then starts at 6-8 = -2.
                playerController.cursor.ShowPath(path, Mathf.Min(actionPoints, path.Count));
                hud.actionPointsBar.MarkElements(actionPoints - path.Count, actionPoints);
                coverMarkSystem.Clean();

                // Only the first cover that contains the destination is highlighted.
                for (int i = 0; i < coverArray.Length; i++)
                {
                    if (coverArray[i].Contains(rallyPointPosition))
                    {
                        coverMarkSystem.MarkCover(coverArray[i]);
                        break;
                    }
                }
            }
            else
            {
                point.y = hero.position.y;
                playerController.cursor.ShowFail(point, true);
                hud.actionPointsBar.MarkElements(-1, -1);
            }
        }
    }

    public override void OnElementTap(InteractiveElement element)
    {
        // Taps are ignored while an attack plays out and outside the player's turn.
        if (state == State.Attack || state == State.None)
        {
            return;
        }

        // In grenade mode only targets can be aimed at, and a second tap within 0.25 of the aimed
        // point throws. Other elements show a failure.
        if (state == State.Grenade)
        {
            var target = element as Target;
            if (target != null)
            {
                if (grenadeAimSystem.aimed && Utils.IsRangeLow(grenadeAimSystem.aimedPoint, element.position, 0.25f))
                {
                    ThrowGrenade(grenadeAimSystem.aimedPoint);
                }
                else
                {
                    AimGrenade(element.position);
                }
            }
            else
            {
                playerController.cursor.ShowFail(element.position, true);
            }
            return;
        }

        // An open aim dialog is closed first, and the tap is then handled as in Ready.
        if (state == State.Aim)
        {
            hud.actionPointsBar.MarkElements(-1, -1);
            aimDialog.Hide();
            state = State.Ready;
        }

        // The first tap on the hero selects it; a second tap opens the character information.
        if (element == hero)
        {
            if (selectedElement == hero)
            {
                selectedElement = null;
                playerController.cursor.Release();
                playerController.ShowCharacterInformation();
            }
            else
            {
                playerController.cursor.SelectElement(hero, hero.information.GetCenterOffset(), hero.information.GetSize(), hero.information.title, false);
                selectedElement = hero;
            }
        }
        else if(element == rallyPoint)
        {
            if(player.overweight)
            {
                playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                hero.dialogView.Show("I'm too heavy.", 2f, 0);
            }
            else if (actionPoints > 0)
            {
                if (rallyPoint.path.Count > 0)
                {
                    state = State.Move;
                    hero.movement.Move(rallyPoint.path);
                    rallyPoint.disable = true;
                }
            }
            else
            {
                playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                hero.dialogView.Show("I don't have enough points.", 2f, 0);
            }
        }
        else
        {
            // Any other element hides the rally point.
            rallyPoint.disable = true;
            // A second tap on the already selected element acts: attack if in range, otherwise
            // walk the path stored by SetPathToTarget on the first tap.
            if (element == selectedElement)
            {
                var target = element as Target;
                if (target != null)
                {
                    var weapon = hero.weapon;

                    if (Utils.IsRangeLow(hero.position, target.position, weapon.range))
                    {
                        AttackTarget(target, weapon);
                    }
                    else if (rallyPoint.path.Count > 0)
                    {
                        if (player.overweight)
                        {
                            playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                            hero.dialogView.Show("I'm too heavy.", 2f, 0);
                        }
                        else if (actionPoints > 0)
                        {
                            state = State.Move;
                            hero.movement.Move(rallyPoint.path);
                        }
                        else
                        {
                            playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                            hero.dialogView.Show("I don't have enough points.", 2f, 0);
                        }
                    }
                }
                else
                {
                    playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                    hero.dialogView.Show("I can't use this in fight.", 2f, 0);
                }
            }
            else if(hero == element)
            {
                selectedElement = null;
                hud.actionPointsBar.MarkElements(-1, -1);
                playerController.cursor.Release();
            }
            else
            {
                // The first tap on a new element selects it and previews what acting on it would
                // cost.
                selectedElement = element;

                var target = element as Target;
                var information = element.information;

                if (target != null)
                {
                    var weapon = hero.weapon;

                    if (Utils.IsRangeLow(hero.position, target.position, weapon.range))
                    {
                        // Both branches show the same selection; only the cost mark differs, and
                        // it is shown only when the attack is affordable.
                        if(actionPoints >= weapon.requiredPoints)
                        {
                            hud.actionPointsBar.MarkElements(actionPoints - weapon.requiredPoints, actionPoints);
                            playerController.cursor.SelectTarget(target, information.GetCenterOffset(), information.GetSize(), information.title, target.healthToInt, target.armorToInt);
                        }
                        else
                        {
                            playerController.cursor.SelectTarget(target, information.GetCenterOffset(), information.GetSize(), information.title, target.healthToInt, target.armorToInt);
                        }
                    }
                    else
                    {
                        // Asks for a path that ends within weapon range of the target rather than
                        // on the target.
                        var path = map.GetPathToTarget(hero.position, target.position, weapon.range);

                        if (path.Count > 0 && fogOfWar.CheckPathVisibility(path))
                        {
                            // If walking still leaves enough for the attack, both costs are
                            // marked, e.g. 8 points, a 3-step path and a 4-point weapon marks from
                            // 1 to 8. Otherwise only the walk is marked.
                            if (actionPoints - path.Count >= weapon.requiredPoints)
                            {
                                hud.actionPointsBar.MarkElements(actionPoints - path.Count - weapon.requiredPoints, actionPoints);
                                playerController.cursor.SelectTarget(target, information.GetCenterOffset(), information.GetSize(), information.title, target.healthToInt, target.armorToInt, path, Mathf.Min(actionPoints, path.Count));
                            }
                            else
                            {
                                hud.actionPointsBar.MarkElements(actionPoints - path.Count, actionPoints);
                                playerController.cursor.SelectTarget(target, information.GetCenterOffset(), information.GetSize(), information.title, target.healthToInt, target.armorToInt, path, Mathf.Min(actionPoints, path.Count));
                            }
                            // Stored on the rally point so the second tap at 471 can walk it.
                            rallyPoint.SetPathToTarget(path, actionPoints);
                        }
                        else
                        {
                            playerController.cursor.ShowFail(selectedElement.position, true);
                            selectedElement = null;
                            rallyPoint.Reset();
                            hud.actionPointsBar.MarkElements(-1, -1);
                        }
                    }
                }
                else 
                {
                    // Item boxes are shown together with their owner; other elements are just
                    // selected.
                    var itemBox = element as ItemBox;
                    if (itemBox != null)
                    {
                        playerController.cursor.SelectElement(itemBox, information.GetCenterOffset(), information.GetSize(), information.title, itemBox.owner);
                    }
                    else
                    {
                        playerController.cursor.SelectElement(element, information.GetCenterOffset(), information.GetSize(), information.title, false);
                    }
                    hud.actionPointsBar.MarkElements(-1, -1);
                }
            }
        }
    }

    /// <summary>
    /// Needs the grenade set by UseGrenade. The point is flattened to the hero's height and pulled
    /// back along the same direction to the grenade range, e.g. hero at the origin, range 5 and a
    /// tap at (6,0,8) gives (3,0,4).
    /// </summary>
    void AimGrenade(Vector3 point)
    {
        var position = hero.position;
        point.y = position.y;
        var distance = Mathf.Min(Vector3.Distance(position, point), grenade.range);
        point = position + (point - position).normalized * distance;

        var hitChance = grenade.GetEstimateHitChance(hero.position, point, player.GetWeaponSkill(WeaponType.Grenade));
        grenadeAimSystem.AimPoint(point, hitChance);
    }

    /// <summary>
    /// Leaves grenade mode without spending points and restores the default weapon and HUD.
    /// </summary>
    void CancelGrenade()
    {
        useGrenade = false;
        hero.SetupDefaultWeapon();
        grenadeAimSystem.Hide();
        hud.actionPointsBar.MarkElements(-1, -1);
        hud.SetActionButtonView(HUD.ActionType.FinishTurn);
        hud.itemBar.Hide();
        state = State.Ready;
    }

    /// <summary>
    /// Points are spent here, not when the grenade is chosen. useGrenade stays true so
    /// OnAttackCompleted can restore the default weapon.
    /// </summary>
    void ThrowGrenade(Vector3 point)
    {
        grenadeAimSystem.Hide();
        hud.SetActionButtonView(HUD.ActionType.FinishTurn);
        hud.itemBar.Hide();
        actionPoints -= grenade.usePoints;

        hud.actionPointsBar.DisableElements(actionPoints, player.actionPoints);
        hero.Throw(grenade, point, this, player.GetWeaponSkill(WeaponType.Grenade));
        state = State.Attack;
        player.ImproveSkill(WeaponType.Grenade);
    }

    /// <summary>
    /// Checks points before ammo and only opens the aim dialog; the points are spent in
    /// OnAimPartSelected.
    /// </summary>
    void AttackTarget(Target target, Weapon weapon)
    {
        if (actionPoints >= weapon.requiredPoints)
        {
			if (weapon.isAvailable)
			{
                var weaponSkill = player.GetWeaponSkill(weapon);
                var hitChance = GetHitChance(weapon, hero.position, target, weaponSkill);
                aimDialog.Show(target, hitChance);
				state = State.Aim;
                playerController.soundController.PlaySound(PlayerSoundController.Sound.ShowAimDialog);
                playerController.cursor.Release();
                selectedElement = null;
			}
			else
			{
                playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
                hero.dialogView.Show("I don't have enough ammo.", 2f, 0);
			}           
        }
        else
        {
            playerController.soundController.PlaySound(PlayerSoundController.Sound.Failed);
            hero.dialogView.Show("I don't have enough points.", 2f, 0);
        }
    }

    /// <summary>
    /// Adds the weapon's own chance and the repeat-attack bonus; the sum is not clamped here.
    /// </summary>
    float GetHitChance(Weapon weapon, Vector3 point, Target target, float weaponSkill)
    {
        return weapon.GetHitChance(point, target, weaponSkill) + postAimSystem.GetHitChance(point, target.position);
    }

    /// <summary>
    /// Observer callback from hero.Attack or hero.Throw. A hit on a living target shows the rounded
    /// damage, while a kill grants experience and shows the amount AddExperience returned.
    /// </summary>
    public void OnTargetHit(AttackResult attackResult, Target target, Hit hit)
    {
        if (attackResult == AttackResult.Miss)
        {
            target.messanger.ShowMessage("Miss", Target.Messanger.MessageType.Damage);
        }
        else
        {
            if (target.alive)
            {
                target.messanger.ShowMessage(Mathf.RoundToInt(hit.damage).ToString(), attackResult == AttackResult.Crit ? Target.Messanger.MessageType.Crit: Target.Messanger.MessageType.Damage);
            }
            else
            {
                var exp = player.AddExperience(target.GetBattleExperience());
                target.messanger.ShowImmediateMessage(string.Format("XP +{0}", Mathf.RoundToInt(exp)), Target.Messanger.MessageType.Damage);
            }
        }
    }

    /// <summary>
    /// Ends the Attack state; after a grenade throw the hero's default weapon is restored first.
    /// </summary>
    public void OnAttackCompleted(Target target)
    {
        if (useGrenade)
        {
            hero.SetupDefaultWeapon();
            useGrenade = false;
        }
        state = State.Ready;
    }

    void OnTurnStarted(TimeEngine engine, TimeEngineListener listener)
    {
        // Only the start of this player's own turn moves the camera.
        if (listener == playerController)
        {
            dynamicCamera.MoveTo(listener.location, true);
        }
    }

    void LateUpdate()
    {
        // Keeps the camera border following the hero only while our turn is active.
        if (hero != null && turn != null)
        {
            dynamicCamera.UpdateBorderPosition(hero.position);
        }
    }

    /// <summary>
    /// Tracks repeated attacks from the same position at the same target position. The bonus goes 0
    /// on the first attack, then 0.15, 0.25 and 0.30 for every later one while neither position
    /// changes.
    /// </summary>
    class PostAimSystem
    {
        public Vector3 point, target;
        public int stage;
        readonly float[] hitChances = { 0.15f, 0.25f, 0.30f };

        public float GetHitChance(Vector3 point, Vector3 target)
        {
            // Unity's Vector3 == compares within a small tolerance, so the hero must attack from
            // effectively the same spot.
            return this.point == point && this.target == target ? hitChances[stage]: 0;
        }

        public void Attack(Vector3 point, Vector3 target)
        {
            if (this.point == point && this.target == target)
            {
                // The stage stops at the last index, so the bonus never goes above 0.30.
                stage = Mathf.Clamp(stage + 1, 0, hitChances.Length - 1);
            }
            else
            {
                // Any change of attacker or target position restarts tracking, and the next
                // identical attack then gets 0.15.
                this.point = point;
                this.target = target;
                stage = 0;
            }
        }
    }
}
