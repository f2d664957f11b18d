/*
 * Result of a feature-request submission, carrying the Ardalis status and the stored id.
 */
using MeldaLix.Application.Support.Common;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

public class SubmitFeatureRequestResult : SupportSubmissionResult;
