/*
 * Data shapes for a training target and its progress entries, where every value-type member is
 * nullable and some dates are plain strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

public class OldTrainingTarget
{

	/// <summary>
	/// Nullable members let a field that is missing from Json.NET input stay null instead of
	/// becoming zero or DateTime.MinValue.
	/// </summary>
	public long? mtt_id { get; set; }
	public long? m_id { get; set; }
	public DateTime? oncreate_datetime { get; set; }
	/// <summary>
	/// start_date and end_date are strings, unlike oncreate_datetime, so any date parsing is left
	/// to the code that reads them.
	/// </summary>
	public string start_date { get; set; }
	public string end_date { get; set; }

	/// <summary>
	/// Each of the four groups below repeats the same six suffixes a, e, f, l, m and v, so one
	/// suffix links a value, a mode, and a start and end figure.
	/// </summary>
	public float? a { get; set; }
	public float? e { get; set; }
	public float? f { get; set; }
	public float? l { get; set; }
	public float? m { get; set; }
	public float? v { get; set; }

	public int? mode_a { get; set; }
	public int? mode_e { get; set; }
	public int? mode_f { get; set; }
	public int? mode_l { get; set; }
	public int? mode_m { get; set; }
	public int? mode_v { get; set; }

	public float? start_bpi_a { get; set; }
	public float? start_bpi_e { get; set; }
	public float? start_bpi_f { get; set; }
	public float? start_bpi_l { get; set; }
	public float? start_bpi_m { get; set; }
	public float? start_bpi_v { get; set; }

	public float? end_bpi_a { get; set; }
	public float? end_bpi_e { get; set; }
	public float? end_bpi_f { get; set; }
	public float? end_bpi_l { get; set; }
	public float? end_bpi_m { get; set; }
	public float? end_bpi_v { get; set; }

	/// <summary>
	/// progresses is a public field rather than a property, and Json.NET still serializes public
	/// fields by default.
	/// </summary>
	public List<OldTrainingProgress> progresses;

}

/// <summary>
/// One progress entry. As in the target above, the date is a string and every number is nullable.
/// </summary>
public class OldTrainingProgress
{

	public string date { get; set; }
	public string scope { get; set; }
	public int? t_id { get; set; }
	public string t_name { get; set; }
	public float? progress { get; set; }
	public float? target { get; set; }
	public float? previous { get; set; }
	public float? previous_training_room { get; set; }
	public int? start_count { get; set; }
}
