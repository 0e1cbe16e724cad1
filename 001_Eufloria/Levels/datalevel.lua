-- The script of the campaign and arena levels that come with level data (campaign.level,
-- arena.level). The level data places the asteroids, greets the player and judges the game
-- by its win and lose rules, so the script adds nothing.

function LevelSetup()
end

function LevelLogic()
end
