/*
 * Player level snapshot with experience figures and timestamps. Every value is nullable, and
 * levelupped is an int, not a bool.
 */
using UnityEngine;
using System;

public class ServerPlayerLevel
{
	public int? level { get; set; }
	public int? exp_limit { get; set; }
	public int? exp { get; set; }
	public DateTime? datetime { get; set; }
	public DateTime? oncreate_datetime { get; set; }

	public int? exp_added { get; set; }
	public int? base_exp { get; set; }
	public int? bonus_exp { get; set; }
	public int? star_bonus_exp { get; set; }
	public int? levelupped { get; set; }
}
